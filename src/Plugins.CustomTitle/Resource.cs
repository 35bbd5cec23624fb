using System;

namespace Plugins.CustomTitle;

public static class Resource
{
    /// <summary>
    /// The local rules file as the plug-in first writes it: comments only, no active rule.
    /// </summary>
    public static string RulesTemplate { get; } = string.Join(Environment.NewLine,
        "# Custom title rules: one rule a line, its fields separated by tabs:",
        "# process name, group pattern, name pattern, group replacement, name replacement.",
        "# The patterns are regular expressions matched against the window title. Without a replacement the",
        "# first non-empty capture group is taken. The name pattern and the replacements may be left out.",
        "");
}
