/*
 * Passes photo sharing intents to the external hpqisiex program. Available looks for that program
 * under the registry install folder, and RetryPending reads a per-user retry flag. Execute turns
 * each non-panorama intent whose id is not 99 into entries of an ExecIntentList document. It
 * groups files by intent id and resolves each file name to a local path through the image map,
 * sending intents in the TurboApps category to a TurboAppLauncher instead. The list is saved to a
 * temp file, hpqisiex runs with it and the cue id and is waited on, and any queued turbo apps run
 * afterwards.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using HP.Utilities;

namespace VeltaTro
{
		public class EServiceRequester : IIntentRequester
    	{
			private string mapFileName;
			private XmlDocument input;
			private XmlDocument output;
			/// <summary>
			/// Fixed name in the temp folder, overwritten on each run that has entries to save.
			/// </summary>
			private string outputFileName = Path.GetTempPath() + "execute.xml";
			private int count = -1;
			/// <summary>
			/// Created by the first TurboApps intent and kept for the life of this object, so
			/// intents from later Execute calls are added to the same launcher.
			/// </summary>
			private TurboAppLauncher turboApp = null;
	
			public EServiceRequester()
			{
			}

			public bool Available()  // is Instant Share installed?
			{
				string baseKey = "SOFTWARE\\MellaDor\\DigitalImaging";
				RegistryKey key = Registry.LocalMachine.OpenSubKey(baseKey);
				if (key == null)
				{
					return false;
				}
				object value = key.GetValue("InstallFolder");
				key.Close();
				string installFolder = (string) value;
				if (installFolder == null)
				{
					return false;
				}
                
				string programPath = installFolder + "Digital Imaging\\bin\\hpqisiex.exe";
				if (!File.Exists(programPath))
				{
					Log.Append("VeltaTro", "EServuceRequester - hpqisiex.exe not found - no IS");
					return false;
				}
				Log.Append("VeltaTro", "EServuceRequester - hpqisiex.exe was found - IS available");
				return true;
			}

			/// <summary>
			/// A missing value makes s null, and a non-string value fails the cast; both exceptions
			/// are caught and give false. The comparison ignores case, so "TRUE" also counts.
			/// </summary>
			public bool RetryPending()
			{
				Log.Append("VeltaTro", "EServiceRequestor - Retry Pending starting");
				string retryKey = "Software\\MellaDor\\DigitalImaging\\Unload";
				try
				{
					RegistryKey  reg = Registry.CurrentUser.OpenSubKey(retryKey, false);
					if (reg == null)
					{
						// The key does not exist.
						return false;
					}
					object value = reg.GetValue("InstantShareRetry");
					reg.Close();
					string s = (string) value;
					if ("true" == s.ToLower())
					{
						Log.Append("VeltaTro", "InstantShareRetry set in the registry so do eservices");
						return true;
					}
					Log.Append("VeltaTro", "InstantShareRetry is not set");
					return false;
				}
				catch (Exception e)
				{
					Log.Append("VeltaTro", "RetryPending - exception=" + e.Message);
					return false;
				}
			}

			public int Count(string intent)
			{
				// count number of intents that use the eservice; an empty intent, as on a retry, has none
				if (intent == "") return 0;
				if (input == null) input = new XmlDocument();
				input.XmlResolver = null;
				input.LoadXml(intent);
				// Selects intent elements under /intents/file that have no panorama child.
				count = input.SelectNodes("/intents/file/intent[not(panorama)]").Count;
				Log.Append("VeltaTro", "EServiceRequester - intent count is " + count.ToString());
				return count;
			}
			
			public void Configure(string device)
			{
				VeltaTro.AppLauncher.LaunchApplication("hpqiscfg", "", device);
			}

			public int SExecute(string intent, string mapFile, string cueId)
			{
				this.Execute(intent, mapFile, cueId);
				return 0;
			}

			public void Execute(string intent, string mapFile, string cueId)
			{
				Log.Append("VeltaTro", "EServiceRequester - Execute starting");

				bool retry = RetryPending();
				// A pending retry continues even with no intents; otherwise zero intents end the
				// call here.
				if ((!retry) && (this.Count(intent)<=0))
				{
					Log.Append("VeltaTro", "No eshare intents to execute");
					return; // nothing to do here.
				}
					
				bool needsExec = false;
				if (intent != "")
				{
					Log.Append("VeltaTro", "EServiceRequester - starting to parse intent");
					try
					{
						mapFileName = mapFile;
						if (input == null) input = new XmlDocument();

						output = new XmlDocument();
						output.LoadXml("<ExecIntentList/>");
						System.Collections.Specialized.StringDictionary map = ImageMapFile.ImageMap(mapFileName);
						input.XmlResolver = null;
						input.LoadXml(intent);

						foreach(XmlNode intentNode in input.SelectNodes("/intents/file/intent[not(panorama)]"))
						{
							String Id = intentNode.SelectSingleNode("@id").InnerXml;
							if ("99" != Id)
							{
								needsExec = true; // let hpqisiex do this directly.
							
								// The path comes from the path attribute of the enclosing file
								// element; a file name missing from the map yields null from the
								// StringDictionary.
								String filePath = intentNode.SelectSingleNode("../@path").InnerXml;
								String fileName = Path.GetFileName(filePath);

								Log.Append("VeltaTro", "inserting intent:" + fileName);
                                                                                                   
								InsertIntentFile(		map[fileName]
														, intentNode
												);
							}
						}
				
				
					}
					catch
					{
						// A parse failure is logged, and a partly built output is not saved or run.
						Log.Append("VeltaTro", "Unhandled exception while trying to parse intent");
						needsExec = false;
					}
				}
				else
					Log.Append("VeltaTro", "intent file is empty - must be a retry");
				{ // Always run execute in case there's another XML around.
					string argsintent = ""; // for execute path and cueId

					// needsExec is also set by TurboApps intents, so the saved list can have no
					// Intent elements while hpqisiex still runs.
					if (needsExec)
					{
						Log.Append("VeltaTro", "EServiceRequester - trying to save to " + outputFileName);
						output.Save(outputFileName); // for hpqisiex.exe execute
						// For example, with cue id 7 the arguments are -exec, the quoted temp
						// path, then -CtxID 7; on a retry with nothing parsed they are only -CtxID
						// 7.
						argsintent = "-exec  \"" + outputFileName + "\" ";// for execute
					}
					else
					{
						Log.Append("VeltaTro", "EServiceRequester - no IS nodes");
						if (!retry)
						{
							Log.Append("VeltaTro", "EServiceRequester - no IS nodes and no retry pending - cancel");
							return;
						}
					}
					
				
					argsintent += "-CtxID " + cueId;
					Log.Append("VeltaTro", "Calling Applauncher for hpqisiex");
					// launch hpqisiex.
					VeltaTro.AppLauncher.RunApplication("hpqisiex", "", argsintent);
					if (turboApp != null)
					{
						turboApp.Execute();
					}
				}
			}

			/// <summary>
			/// A missing id, label, category or service type attribute makes SelectSingleNode
			/// return null and throws here; Execute catches that and saves no list.
			/// </summary>
			private void InsertIntentFile(string file, XmlNode intent)
			{
				String id = intent.SelectSingleNode("@id").InnerXml;
				String label = intent.SelectSingleNode("@label").InnerXml;
				String category = intent.SelectSingleNode("@category").InnerXml;
				String type = intent.SelectSingleNode("service/@type").InnerXml;
	
				if (category == "TurboApps")
				{
					if (turboApp == null) turboApp = new TurboAppLauncher();
					turboApp.AddIntent(label, intent.InnerXml, file);
				}
				else
				{
					XmlNode i = InsertIntent(id, label, type);
					i = i.SelectSingleNode("FileList");
					XmlNode f = AppendElement(i, "FileProperties");
					AppendElement(f, "ViewName");
					AppendElementText(f, "FileName", file);
				}
			}

			/// <summary>
			/// Finds or creates by IntentId: a second file for an existing id reuses that Intent
			/// element, so its FileList gathers all such files.
			/// </summary>
			private XmlNode InsertIntent(String intentId, String label, String type)
			{
				String xpath = "ExecIntentList/Intent[IntentId='"+ intentId + "']";
				XmlNode i = output.SelectSingleNode(xpath);
				if (i != null)
				{
					return i;
				}

				i = AppendElement(output.DocumentElement, "Intent");

				AppendElementText(i, "IntentId", intentId);
				AppendElementText(i, "Label", label);
				AppendElementText(i, "Type", type);
				// Left empty here; InsertIntentFile adds one FileProperties entry per file,
				// holding an empty ViewName and the FileName.
				AppendElement(i, "FileList");
				return i;
			}

			private void AppendElementText(XmlNode n, String element, String text)
			{
				AppendText(AppendElement(n, element), text);
			}

			/// <summary>
			/// Elements are created from output, the document they are appended to, since
			/// XmlNode.AppendChild rejects nodes owned by another document.
			/// </summary>
			private XmlNode AppendElement(XmlNode n, String element)
			{				
				return n.AppendChild(output.CreateElement(element));
			}

			private void AppendText(XmlNode n, String text)
			{
				n.AppendChild(output.CreateTextNode(text));
			}
		
			
	}
}
