/*
 * Turns the raw argument array into a command, a drive index, a list of source/target path pairs,
 * a list of bare flags and a key/value map. The first argument selects the command. Every later
 * argument is either a flag (no ':') or a key:value pair split at its first ':'. The keys
 * "-device", "-file" and "-folder" get special handling, and "-device" is resolved against the
 * drives reported by the NMS engine, so that engine must be usable before parsing. A file or
 * folder argument may carry a bracketed target, as in "-folder[/backup]:D:\photos".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CDBurnerXP.Burning;

namespace CDBurnerXP.CommandLine
{
    /// <summary>
    /// Holds one source path from the command line and the path it should get on the disc; the
    /// target is empty when no brackets were given.
    /// </summary>
    public struct FileFolderArgument
    {
        public string SourcePath;
        public string TargetPath;

        /// <summary>
        /// Indicates that the source is a file
        /// </summary>
        public bool IsFile
        {
            // Checks the file system on every read, so the answer can change between calls; any
            // exception counts as not a file.
            get
            {
                try
                {
                    return System.IO.File.Exists(this.SourcePath);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Indicates that the source is a folder
        /// </summary>
        public bool IsDir
        {
            // Same live check as IsFile, but for directories; any exception counts as false.
            get
            {
                try
                {
                    return System.IO.Directory.Exists(this.SourcePath);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public FileFolderArgument(string source, string target)
        {
            // Both paths are trimmed, so a null argument throws here; the parser always passes at
            // least an empty target.
            this.SourcePath = source.Trim();
            this.TargetPath = target.Trim();
        }
    }

	class CommandLineOptions
	{
        private List<string> m_Flags = new List<string>();
		private Command m_Command;
		private FileAndFolderList m_FilesAndFolders = new FileAndFolderList();
        private Dictionary<string, string> m_Arguments = new Dictionary<string, string>();
        /// <summary>
        /// Stays 0, the first drive, when no -device argument is given.
        /// </summary>
        private short m_DeviceIndex = 0;

        public Dictionary<string, string> Arguments
        {
            get { return this.m_Arguments; }
        }

        public FileAndFolderList FilesAndFolders
        {
            get { return this.m_FilesAndFolders; }
        }
		
		public Command Command
        {
			get
            {
				return this.m_Command;
			}
			set
            {
				this.m_Command = value;
			}
		}
		
		public short DeviceIndex
        {
			get
            {
				return this.m_DeviceIndex;
			}
		}

        public List<string> Flags
        {
            get { return this.m_Flags; }
        }

		/// <summary>
		/// Throws ArgumentNullException for an empty array and also for an unusable -device value;
		/// Main treats that exception type as missing arguments.
		/// </summary>
		public CommandLineOptions(string[] args)
        {
            //Check that we have arguments
            if (args.Length == 0) throw new ArgumentNullException("args");
			
			//Check for command
			string cmd = args[0].Replace("-", "").ToLower();
			// The match ignores case and dashes, so "--BurnData" and "burndata" both select
			// BurnData; with no match the field keeps default(Command), which is ListDrives.
			foreach (var command in Enum.GetValues(typeof(Command))) {
				if (command.ToString().ToLower() == cmd) {
					this.m_Command = (Command)command;
					break;
				}
			}
			
			//Give up?
			if (args.Length < 2) return;
			
			//Go through all arguments
			for (int i = 1; i < args.Length; i++) {
                if (!args[i].Contains(":"))
                {
                    this.m_Flags.Add(args[i]);
                }
                else
                {
                    //Value pair, separated by ':'; Since the value could also contain ':', the key cannot contain ':'
                    string key = args[i].Substring(0, args[i].IndexOf(':'));
                    string ckey = key; //Cleaned up key, without character information
                    if (ckey.Contains("["))
                    {
                        // ckey drops the bracket part so that "-file[/docs]" is dispatched as
                        // "-file", while key keeps the brackets for target extraction.
                        ckey = key.Substring(0, key.IndexOf('['));
                    }
                    // Everything after the first ':' is the value, so "-file:C:\a.txt" yields key
                    // "-file" and value "C:\a.txt".
                    string value = args[i].Substring(key.Length + 1, args[i].Length - key.Length - 1);
                    switch (ckey)
                    {
                        case "-device":
                            //Normalize drive letter, letters are uppercase
                            string driveLetter = value.ToUpper();
                            bool found = false;

                            //Search the device list for the given device letter
                            for (short k = 0; k < BurningEngine.NmsEngine.GetDeviceCount(); k++)
                            {
                                // The loop does not stop at a match, so if several devices report
                                // the same letter, the last index wins.
                                if (BurningEngine.NmsEngine.GetDevice(k).GetDriveLetter() == driveLetter)
                                {
                                    this.m_DeviceIndex = k;
                                    found = true;
                                }
                            }

                            if (!found)
                            {
                                try
                                {
                                    // Falls back to reading the value as a numeric index, as in
                                    // "-device:1"; any short is accepted here, and the range is
                                    // checked later by Commands.CheckDeviceValid.
                                    this.m_DeviceIndex = Convert.ToInt16(value);
                                }
                                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                                {
                                    //Value is not a number, or does not fit in a short
                                    throw new ArgumentNullException("device");
                                }
                            }
                            break;
                        case "-file":
                        case "-folder":
                            string source = value;
                            string target = "";
                            if (key.Contains("["))
                            {
                                target = key.TrimEnd(']');
                                int openBracket = key.IndexOf('[');
                                // Worked example: key "-file[/docs]" becomes "-file[/docs" after
                                // TrimEnd, '[' is at index 5, and Substring(6, 5) gives "/docs".
                                target = target.Substring(openBracket + 1, target.Length - openBracket - 1);
                            }
                            this.m_FilesAndFolders.Add(new FileFolderArgument(source, target));
                            break;
                        default:
                            // Any other key is stored under its raw key, brackets included; a
                            // repeated key keeps its last value.
                            this.m_Arguments[key] = value;
                            break;
                    }
                }
			}
		}

        /// <summary>
        /// A typed list that lets commands pick file entries out of mixed file and folder
        /// arguments.
        /// </summary>
        public class FileAndFolderList : List<FileFolderArgument>
        {
            /// <summary>
            /// Checks if the list contains at least one file argument
            /// </summary>
            public bool HasAtLeastOneFile()
            {
                // Iterates over an array copy, and each IsFile call queries the file system.
                foreach (FileFolderArgument arg in this.ToArray())
                {
                    if (arg.IsFile) return true;
                }
                return false;
            }

            /// <summary>
            /// Gets the first file argument
            /// </summary>
            public FileFolderArgument GetFirstFile()
            {
                foreach (FileFolderArgument arg in this.ToArray())
                {
                    if (arg.IsFile) return arg;
                }
                // With no file present it returns a default struct whose paths are null; BurnIso
                // calls HasAtLeastOneFile first to avoid that result.
                return new FileFolderArgument();
            }
        }
	}
}
