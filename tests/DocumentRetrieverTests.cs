namespace Tests;

public class DocumentRetrieverTests
{
    [Theory]
    [InlineData("Inventor", "InventorRetriever", "Inventor.Application")]
    [InlineData("winproj", "MsProjectRetriever", "MSProject.Application")]
    [InlineData("VISIO", "VisioRetriever", "Visio.Application")]
    public void ItsProcessReachesTheApplicationLookupAndAnotherIsDeclined(string process, string retriever, string progId)
    {
        using var host = new Host();

        Assert.Contains($"{retriever}: error: Operation unavailable ({progId})", host.Document(process, "Part1"));
        Assert.Contains($"{retriever}: none", host.Document("notepad", "x"));
    }
}
