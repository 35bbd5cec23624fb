using System.Text;
using OpenMcdf;
using Plugins.CustomTitle;

namespace Tests;

// One class: the common rules file lies in the plug-in's assembly folder, shared by these tests.
public class CustomTitleTests : IDisposable
{
    private const string RulesFileName = "Custom title rules.txt";
    private static readonly string CommonRulesFile = Path.Combine(AppContext.BaseDirectory, RulesFileName);
    private static readonly string NL = Environment.NewLine;

    public CustomTitleTests()
    {
        File.WriteAllText(CommonRulesFile, "edit\t^(.+) - Common$" + NL);
    }

    public void Dispose() => File.Delete(CommonRulesFile);

    private static void WriteLocalRules(string dataDir, params string[] rules)
    {
        Directory.CreateDirectory(dataDir);
        File.WriteAllText(Path.Combine(dataDir, RulesFileName), string.Join(NL, rules) + NL);
    }

    private static string Custom(Host host, string process, string title) =>
        host.Document(process, title).Single(l => l.StartsWith("CustomTitleRetreiver: "))["CustomTitleRetreiver: ".Length..];

    [Fact]
    public void LocalAndCommonRulesGiveTheDocumentOfATitle()
    {
        using var host = new Host();
        WriteLocalRules(host.DataDir,
            "# comment\tline",
            "edit\t^(x)?(\\w+) = (\\w+)$\t = (\\w+)$",
            "short",
            "view\t^(.+)\\.txt$\t\t$1 group\t",
            "view\t^(.+)\\.log$\t.+\tno $2 such\tname $1");

        Assert.Equal("group=a name=b type=Recent Document", Custom(host, "edit", "a = b"));
        Assert.Equal("group=c name=c type=Recent Document", Custom(host, "EDIT", "c - Common"));
        Assert.Equal("group=r group name=r group type=Recent Document", Custom(host, "view", "r.txt"));
        Assert.Equal("none", Custom(host, "view", "nothing matches"));
        Assert.Equal("none", Custom(host, "other", "a = b"));
    }

    [Fact]
    public void StartWritesTheTemplateWhereNoLocalRulesAre()
    {
        using var host = new Host();

        Assert.Equal(Resource.RulesTemplate, File.ReadAllText(Path.Combine(host.DataDir, RulesFileName)));
        Assert.Equal("none", Custom(host, "edit", "#comment - x"));
    }

    [Theory]
    [InlineData("custom old", null, "custom old", false)]
    [InlineData("custom old", "template", "custom old", false)]
    [InlineData("custom old", "custom new", "custom new", true)]
    [InlineData("template", "custom new", "custom new", false)]
    public void StartMigratesTheOldRulesFile(string old, string? local, string expectedLocal, bool oldKept)
    {
        string Text(string value) => value == "template" ? Resource.RulesTemplate : value;
        var root = Directory.CreateTempSubdirectory("plugin-host-").FullName;
        var dataDir = Path.Combine(root, "data");
        Directory.CreateDirectory(dataDir);
        var oldFile = Path.Combine(dataDir, "RecentFileCache.rules");
        File.WriteAllText(oldFile, Text(old));
        if (local != null)
        {
            File.WriteAllText(Path.Combine(dataDir, RulesFileName), Text(local));
        }

        using (new PluginHost.PluginComposition(dataDir, new Dictionary<string, object?>()))
        {
            Assert.Equal(Text(expectedLocal), File.ReadAllText(Path.Combine(dataDir, RulesFileName)));
            Assert.Equal(oldKept, File.Exists(oldFile));
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void AChangedLocalRulesFileTakesEffectAtTheNextLookup()
    {
        using var host = new Host();
        WriteLocalRules(host.DataDir, "edit\t^(\\w+) - Edit$");
        Assert.Equal("group=one name=one type=Recent Document", Custom(host, "edit", "one - Edit"));

        WriteLocalRules(host.DataDir, "edit\t^(\\w+) - Edit$\t\tnew $1");

        var deadline = DateTime.UtcNow.AddSeconds(10);
        string document;
        do
        {
            Thread.Sleep(100);
            document = Custom(host, "edit", "two - Edit");
            Custom(host, "edit", "another window");
        } while (document != "group=new two name=new two type=Recent Document" && DateTime.UtcNow < deadline);
        Assert.Equal("group=new two name=new two type=Recent Document", document);
    }

    [Fact]
    public void WithJumpListsOnTheNameIsTheRecentFilesPathCachedPerWindow()
    {
        var config = Directory.CreateTempSubdirectory("jump-lists-").FullName;
        var folder = Path.Combine(config, "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        Directory.CreateDirectory(folder);
        WriteJumpList(Path.Combine(folder, "1.automaticDestinations-ms"),
            ("/old/report.txt", new DateTime(2026, 1, 1)), ("/new/report.txt", new DateTime(2026, 2, 1)), ("/new/other.txt", new DateTime(2026, 3, 1)));
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        try
        {
            using var host = new Host();
            WriteLocalRules(host.DataDir, "notepad\t^(.+) - Notepad$");
            Assert.Equal("group=x.txt name=x.txt type=Recent Document", Custom(host, "notepad", "x.txt - Notepad"));

            host.Composition.Settings.Set("JumpList-IsEnabled", true);
            Assert.Equal("group=report.txt name=/new/report.txt type=Recent Document", Custom(host, "notepad", "report.txt - Notepad"));
            Assert.Equal("group=missing.txt name=missing.txt type=Recent Document", Custom(host, "notepad", "missing.txt - Notepad"));

            // Read from jump lists already read, the path is cached for the window, so a deleted jump list is not asked.
            Assert.Equal("group=report.txt name=/new/report.txt type=Recent Document", Custom(host, "notepad", "report.txt - Notepad"));
            Assert.Equal("group=report.txt name=/new/report.txt type=Recent Document", Custom(host, "notepad", "report.txt - Notepad"));
            Directory.Delete(folder, true);
            Assert.Equal("group=report.txt name=/new/report.txt type=Recent Document", Custom(host, "notepad", "report.txt - Notepad"));
            Assert.Equal("group=other.txt name=other.txt type=Recent Document", Custom(host, "notepad", "other.txt - Notepad"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            Directory.Delete(config, true);
        }
    }

    private static void WriteJumpList(string path, params (string Path, DateTime LastModified)[] entries)
    {
        using var root = RootStorage.Create(path);
        using var stream = root.CreateStream("DestList");
        using var writer = new BinaryWriter(stream);
        var header = new byte[32];
        BitConverter.GetBytes(entries.Length).CopyTo(header, 4);
        writer.Write(header);
        foreach (var entry in entries)
        {
            var fixedPart = new byte[130];
            BitConverter.GetBytes(entry.LastModified.ToFileTimeUtc()).CopyTo(fixedPart, 100);
            BitConverter.GetBytes((ushort)entry.Path.Length).CopyTo(fixedPart, 128);
            writer.Write(fixedPart);
            writer.Write(Encoding.Unicode.GetBytes(entry.Path));
            writer.Write(new byte[4]);
        }
    }
}
