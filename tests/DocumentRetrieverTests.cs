namespace Tests;

public class DocumentRetrieverTests
{
    [Theory]
    [InlineData("acad", "AutoCADRetriever", "AutoCAD.Application")]
    [InlineData("Inventor", "InventorRetriever", "Inventor.Application")]
    [InlineData("WINPROJ", "MsProjectRetriever", "MSProject.Application")]
    [InlineData("VISIO", "VisioRetriever", "Visio.Application")]
    public void OwnProcessReachesTheComLookup(string process, string retriever, string progId)
    {
        // The COM class is not registered here, so the retriever reports the error. The notepad
        // line after it shows that processing continues.
        var lines = ExampleHost.Run($"{process}\t42\tDrawing\nnotepad\t43\tnotes.txt - Notepad\n", "document");

        Assert.Equal([$"error from {retriever}: COMException: Invalid class string: {progId} (0x800401F3 (CO_E_CLASSSTRING))", "no document"], lines);
    }
}
