/*
 * Parses the arguments, runs the chosen command through Commands and turns COM failures into a
 * nonzero exit code.
 */
using System;
using RocketDivision.StarBurnX;

namespace CDBurnerXP.CommandLine
{
	/// <summary>
	/// Names are matched against the first argument regardless of case; ListDrives is value 0, so
	/// it is also the command used when nothing matches.
	/// </summary>
	public enum Command
    {
		ListDrives,
		Eject,
        Load,
		BurnData,
		BurnAudio,
        Erase,
        BurnIso
	}
	
	class Program
    {
		private static int Main(string[] args) {
			//Parse arguments
			CommandLineOptions options = null;
			try {
				options = new CommandLineOptions(args);
			} catch (ArgumentNullException) {
                // Any ArgumentNullException from parsing ends here with this message, including
                // one caused by a bad -device value.
                Console.WriteLine("No command line arguments given.");
				return 0; //Missing or invalid arguments
			}
			
			//COM calls might throw exceptions
			try {
				//Execute command
				switch (options.Command)
        {
					case Command.ListDrives:
						Commands.ListDrives();
						break;
                    case Command.Erase:
                        Commands.Erase(options.DeviceIndex);
                        break;
                    case Command.Load:
                        Commands.Load(options.DeviceIndex);
                        break;
					case Command.BurnData:
						Commands.BurnData(options.DeviceIndex, options);
						break;
					case Command.BurnAudio:
						Commands.BurnAudio(options.DeviceIndex, options);
						break;
                    case Command.BurnIso:
                        Commands.BurnIso(options.DeviceIndex, options);
                        break;
					// Command.Eject has no case of its own and lands here, along with any other
					// value.
					default:
						Commands.Eject(options.DeviceIndex);
						break;
				}
			}
			catch (System.Runtime.InteropServices.COMException ex) {
				Console.WriteLine("An error occured while executing the command: " + ex.Message);
				// The COM HRESULT becomes the process exit code.
				return ex.ErrorCode;
			}
			
			return 0;
		}
	}
}
