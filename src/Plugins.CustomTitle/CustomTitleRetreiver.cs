using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
	[DocumentRetreiver( DocumentCacheOption = DocumentCacheOption.Cache, CallOrder = 11 )]
	public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
	{
		private readonly string _commonRulesDir;
		private readonly string _localRulesDir;
		private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
		private readonly object _lock = new object();
		private readonly RecentFileCache _recentFileCache;
		private CustomTitleFileWatcher _fileWatcher;
		private string _localRulesFile;
		private string _commonRulesFile;
		private Rule[] _rules;

		private string LocalRulesFile
		{
			get
			{
				if ( null == _localRulesFile )
				{
					_localRulesFile = GetLocalRulesFilePath();
					// Watching starts the first time the local path is read, which is the first
					// rules parse.
					TryStartWatchingFile();
				}
				return _localRulesFile;
			}
		}

		private string CommonRulesFile
		{
			get { return _commonRulesFile ?? (_commonRulesFile = GetCommonRulesFilePath()); }
		}

		private Rule[] Rules
		{
			// Local rules come first, so on the same process they are tried before common ones;
			// Union also drops rules that compare equal, and Rule keeps reference equality, so in
			// practice none are dropped.
			get { return _rules ?? (_rules = ParseRules( LocalRulesFile ).Union( ParseRules( CommonRulesFile ) ).ToArray()); }
		}

		public CustomTitleRetreiver( String commonRulesDir, String localRulesDir,
									 JumpListRecentFileRetriever jumpListRecentFileRetriever )
		{
			_commonRulesDir = commonRulesDir;
			_localRulesDir = localRulesDir;
			_jumpListRecentFileRetriever = jumpListRecentFileRetriever;
			_recentFileCache = new RecentFileCache();
		}

		public string GetCommonRulesFilePath()
		{
			return Path.Combine( _commonRulesDir, "Custom title rules.txt" );
		}

		public string GetLocalRulesFilePath()
		{
			return Path.Combine( _localRulesDir, "Custom title rules.txt" );
		}

		public DocumentInfo GetDocument( ApplicationInfo application )
		{
			lock ( _lock )
			{
				if ( Rules != null )
				{
					// A cache hit returns before any rule runs, so a rules reload does not touch
					// entries already cached.
					var cachedDocument = _recentFileCache.GetOrClearFromCache( application ); //cache uses applicationInfo. It doesn't use rules.

					if ( cachedDocument != null )
					{
						return cachedDocument;
					}

					foreach ( Rule rule in Rules.Where( r => string.Equals( application.ProcessName, r.ProcessName, StringComparison.OrdinalIgnoreCase ) ) )
					{
						string documentName = "";
						string documentType = "";

						if ( null != rule.GroupReplacement )
						{
							if ( false == TransformNormal( application.WindowTitle, rule.GroupPattern, rule.GroupReplacement, out documentName ) )
							{
								// When the group pattern has a replacement but does not match the
								// title, this rule is skipped.
								continue;
							}
						}
						else
						{
							Match match = Regex.Match( application.WindowTitle, rule.GroupPattern );

							if ( match.Success && match.Groups.Count >= 2 )
							{
								// The first non-empty capture group wins, so alternatives can sit
								// in separate groups, e.g. "(a)|(b)".
								for ( int i = 1; i < match.Groups.Count; i++ )
								{
									documentName = match.Groups[i].ToString().Trim();
									if ( !String.IsNullOrEmpty( documentName ) )
									{
										break;
									}
								}
							}
						}

						if ( null != rule.NamePattern )
						{
							if ( null != rule.NameReplacement )
							{
								if ( false == TransformNormal( application.WindowTitle, rule.NamePattern, rule.NameReplacement, out documentType ) )
								{
									// A name pattern with a replacement that does not match skips
									// the rule even when a group name was found.
									continue;
								}
							}
							else
							{
								Match match = Regex.Match( application.WindowTitle, rule.NamePattern );

								if ( match.Success && match.Groups.Count >= 2 )
								{
									for ( int i = 1; i < match.Groups.Count; i ++ )
									{
										documentType = match.Groups[i].ToString().Trim();
										if ( !String.IsNullOrEmpty( documentType ) )
										{
											break;
										}
									}
								}
							}
						}
						else
						{
							// With no name pattern, the group name doubles as the document name.
							documentType = documentName;
						}

						// An empty group name falls through to the next matching rule; if none
						// yields one, null is returned.
						if ( !string.IsNullOrEmpty( documentName ) )
						{
							if ( _jumpListRecentFileRetriever.IsEnabled )
							{
								var (documentWithFilePath, usingJumpListCache) = _jumpListRecentFileRetriever.GetRecentFilePathDocument( documentName, application.ProcessId.Value );
								var documentInfo = new DocumentInfo
								{
									DocumentGroupName = documentName,
									DocumentName = documentWithFilePath ?? documentType,
									DocumentType = "Recent Document"
								};

								// With the jump list on, a result is cached only when the jump
								// list cache was used and either a path was found or retries ran
								// out; otherwise the next call looks again.
								if ( usingJumpListCache &&
									( documentWithFilePath != null || _recentFileCache.CheckJumpListFileRetryExceeded( alwaysWindowTitle: true ) ) )
								{
									_recentFileCache.Cache( application, documentInfo );
								}

								return documentInfo;
							}
							else
							{
								var documentInfo = new DocumentInfo
								{
									DocumentGroupName = documentName,
									DocumentName = documentType,
									DocumentType = "Recent Document"
								};
								_recentFileCache.Cache( application, documentInfo );
								return documentInfo;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Reports whether the pattern matched at least once; the title is passed through Result
		/// for every match, and unmatched text is kept.
		/// </summary>
		private bool TransformNormal(string title, string pattern, string replacement, out string result)
		{
			int replacementCount = 0;
			result = Regex.Replace( title, pattern, match =>
			{
				replacementCount++;
				return match.Result( replacement );
			} );
			return replacementCount > 0;
		}

		public void Dispose()
		{
			lock ( _lock )
			{
				CancelWatchingFile();
			}
		}

		private void TryStartWatchingFile()
		{
			try
			{
				// Dropping an earlier watcher keeps a single Changed handler attached.
				CancelWatchingFile();
				_fileWatcher = new CustomTitleFileWatcher( LocalRulesFile );
				_fileWatcher.Changed += OnLocalRulesChanged;
				_fileWatcher.Start();
			}
			catch ( Exception e )
			{
				ApplicationLog.WriteError( e );
			}
		}

		private void CancelWatchingFile()
		{
			if ( _fileWatcher != null )
			{
				_fileWatcher.Changed -= OnLocalRulesChanged;
				_fileWatcher.Stop();
				_fileWatcher = null;
			}
		}

		private void OnLocalRulesChanged( object sender, EventArgs e )
		{
			lock ( _lock )
			{
				// Only the local file is watched; changes to the common file take effect only
				// after restart.
				_rules = null; //get rules parsed on next request.
			}
		}

		private static Rule[] ParseRules( string filePath )
		{
			try
			{
				string content = string.Empty;
				// A missing file leaves content empty and gives no rules rather than an error.
				IOHelper.PerformIOActionWithRetry(() =>
				{
					if ( File.Exists( filePath ) )
					{
						// Lines split on Environment.NewLine only, so a rules file saved with
						// other line endings stays one line and yields at most one rule.
						content = File.ReadAllText( filePath, Encoding.UTF8 );
					}
				} );
				return content
					.Split( new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries )
					.Where( x => !x.StartsWith( "#" ) && x.IndexOf( '\t' ) > 0 )
					.Select( x =>
					{
						string[] split = x.Split( '\t' );
						return new Rule
						{
							ProcessName = split[0].Trim(),
							GroupPattern = split[1].Trim(),
							NamePattern = GetRulePart( split, 2 ),
							GroupReplacement = GetRulePart( split, 3 ),
							NameReplacement = GetRulePart( split, 4 )
						};
					} )
					.ToArray();
			}
			catch ( Exception e )
			{
				ApplicationLog.WriteError( e );
				// Any read or parse failure is logged and treated as an empty rule set for that
				// file.
				return new Rule[0];
			}
		}

		internal static string GetRulePart( string[] split, int index )
		{
			if ( split.Length <= index )
			{
				return null;
			}

			// Blank or whitespace fields count as absent, which selects the match-group path over
			// replacement.
			string value = split[index]?.Trim();
			if ( !string.IsNullOrEmpty( value ) )
			{
				return value;
			}
			return null;
		}

		private class Rule
		{
			public string ProcessName { get; set; }
			public string GroupPattern { get; set; }
			public string NamePattern { get; set; }
			public string GroupReplacement { get; set; }
			public string NameReplacement { get; set; }
		}
	}
}
