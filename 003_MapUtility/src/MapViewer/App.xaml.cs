/*
 * Starts the WPF map viewer, or runs it as a batch extractor when command-line arguments are
 * given. OnStartup opens log.txt through Global and runs StartupWork. Only after that does it hook
 * the dispatcher and app-domain exception handlers. All three failure routes end in OnException,
 * which logs the exception and shuts the application down. StartupWork checks that lightmap1.tbl
 * exists, may attach to a command prompt's console, then handles each argument in turn, passing
 * extraction requests to ExtractImages, which cuts lightmap1 into a grid of PNG layer images. With
 * no arguments, startup goes on to the StartupUri set by InitializeComponent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MapUtility;
using System.Windows.Threading;
using CoreLib;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using CoreLib.Graphics;
using System.Diagnostics;

namespace MapViewer
{
	public sealed class App : Application
	{

		/// <summary>
		/// AttachConsole lets this GUI process write Console output into a console that already
		/// exists.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError=true)]
		static extern bool AttachConsole(int dwProcessId);
		[DllImport("kernel32.dll", SetLastError=true)]
		static extern bool FreeConsole();
		/// <summary>
		/// Set when StartupWork attaches to a command prompt; -help then prints to that console
		/// instead of a message box.
		/// </summary>
		bool AttachedConsole = false;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			// log.txt is created in the working directory and overwritten on every start;
			// AutoFlush writes each line to disk at once, so the log stays complete if the process
			// ends suddenly.
			StreamWriter log = new StreamWriter("log.txt", false) { AutoFlush = true };
			try{
				Global.SetLog(log);
				Global.Log.WriteLine("Successfully reached start");

				StartupWork(e.Args);

				// The handlers are added only after StartupWork returns, so a failure while
				// arguments are handled, such as a bad -extract number, reaches the catch below
				// instead.
				this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			}
			catch(Exception ex)
			{
				OnException(ex);
			}
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			OnException(e.Exception);
			// Marking the exception handled stops WPF from ending the process itself, leaving the
			// Shutdown in OnException to do it.
			e.Handled = true;
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// This event cannot keep the runtime from terminating; it only gets the exception into
			// the log first.
			OnException((Exception)e.ExceptionObject);
		}

		/// <summary>
		/// Shows a notice, writes each part of the exception to the log, then closes the log and
		/// shuts down. Each part sits in its own try, so a property that throws while being read or
		/// formatted costs only its own line.
		/// </summary>
		private void OnException(Exception ex)
		{
			TextWriter log = Global.Log;
			MessageBox.Show("A fatal error has occurred. Send in log.txt. The application will now exit.");
			log.WriteLine();
			log.WriteLine();
			log.WriteLine("#################################");
			log.WriteLine("An exception has occurred.");
			log.WriteLine("#################################");
			try
			{
				log.WriteLine(DateTime.UtcNow);
			}
			catch
			{
				log.WriteLine("Failed to write date");
			}
			try
			{
				log.WriteLine("Message: " + ex.Message);
			}
			catch
			{
				log.WriteLine("Could not write Message!");
			}
			try
			{
				log.WriteLine("Source: " + ex.Source);
			}
			catch
			{
				log.WriteLine("Could not write Source!");
			}
			try
			{
				log.WriteLine("Target Site: " + ex.TargetSite);
			}
			catch
			{
				log.WriteLine("Could not write Target Site!");
			}
			try
			{
				log.WriteLine("Stack Trace: " + ex.StackTrace);
			}
			catch
			{
				log.WriteLine("Could not write Stack Trace!");
			}
			try
			{
				log.WriteLine("Misc data");
				foreach (object entry in ex.Data)
				{
					log.WriteLine(entry);
				}
			}
			catch
			{
				log.WriteLine("Could not write misc data");
			}
			// The log is closed before Shutdown, so the file is released even if the process then
			// ends abruptly.
			Global.Log.Close();
			Shutdown();
		}

		protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
		{
			base.OnSessionEnding(e);
			// Releases log.txt when Windows logs off or shuts down.
			Global.Log.Close();
		}



		/// <summary>
		/// WPF requires the UI thread to be a single-threaded apartment.
		/// </summary>
		[STAThread]
		[System.Diagnostics.DebuggerNonUserCode()]
		public static void Main()
		{
			App app = new App();
			// InitializeComponent sets StartupUri, which Run uses to open Display.xaml once
			// startup has finished.
			app.InitializeComponent();
			app.Run();
		}




		/// <summary>
		/// All arguments are handled in order, and several switches may each run. Shutdown is
		/// called after the loop finishes, or when the run stops before it.
		/// </summary>
		private void StartupWork(string[] args)
		{
			// RootPath is set before any argument check, so batch and interactive runs both use
			// the map folder under Settings.GamePath.
			Global.RootPath = Settings.GamePath + @"\map";

			if (args.Length > 0)
			{
				Global.Log.WriteLine("ARGUMENTS: ");
				for (int i = 0; i < args.Length; i++)
				{
					Global.Log.WriteLine("Argument {0}: {1}", i.ToString(), args[i]);
				}

				string location = Settings.GamePath + @"\map\lightmap1.tbl";
				// Only lightmap1.tbl is checked, because ExtractImages loads only lightmap1.
				if (!File.Exists(location))
				{
					// No console is attached yet, so the message goes to a message box.
					MessageBox.Show("Lightmap1.tbl was not found. Check that GamePath in settings.txt is correct.", "MapViewer v" + AssemblyEx.GetVersion());
					Global.Log.WriteLine("MapViewer is exiting because lightmap1.tbl was not found.");
					Global.Log.WriteLine("Searched path was {0}", location);
					Shutdown();
					return;
				}

				//If console has started (by checking for running command prompts) attach a console
				Process[] runningProcesses = Process.GetProcessesByName("cmd");
				// With exactly one cmd process, that one is taken as the caller and its console is
				// attached. With several, none can be picked, so the user chooses between running
				// without console output or quitting. With none, output goes only to the log and
				// message boxes.
				if(runningProcesses.Length > 1)
				{
					MessageBoxResult result = MessageBox.Show("You have multiple command prompts open. Because the programmer is so stupid, he does not know how to find out which called this. This means that you will not get status information. Do you want to continue (yes) or quit and close some command prompts (no)?", "MapViewer v" + AssemblyEx.GetVersion(), MessageBoxButton.YesNo);
					if (result == MessageBoxResult.No)
					{
						Shutdown();
						return;
					}
				}
				else if(runningProcesses.Length == 1)
				{
					AttachConsole(runningProcesses[0].Id);
					AttachedConsole = true;

					Global.Log.WriteLine("Successfully attached console.");

				}


				// This line is visible only where a console was attached.
				Console.WriteLine("MapViewer v" + AssemblyEx.GetVersion());


				// Every argument is tested against all three switches through separate ifs, so one
				// argument could match more than one of them.
				foreach (string s in args)
				{
					//Write help command
					if ((s.Length >= 5) && (s.Substring(0, 5).ToLower() == "-help"))
					{
						// The check above matches any argument whose first five characters are
						// -help in any letter case, so -Help and -helpme both show help.
						if (AttachedConsole)
						{
							Console.WriteLine("MapViewer v" + AssemblyEx.GetVersion());
							Console.WriteLine();
							// {0} and {1} are filled with lightmap1's size in blocks from
							// Settings.
							Console.Write(
@"
COMMAND-LINE ARGUMENTS

-extract([offsetX],[offsetY],[imageSizeX],[imageSizeY],[numImagesX],[numImagesY])
Extracts parts of the map in .png files.
Blocks are groups of 32x32 pixels. There are {0}x{1} blocks in lightmap1.
offsetX, offsetY: The top-left image's offset from the top-left of the map in blocks.
imageSizeX, imageSizeY: The size of each image you want to extract.
numImagesX, numImagesY: How many images to extract in the x and y directions.
Warning: Extracting too much could lead to running out of memory and then crashing.
Note that there cannot be any spaces.

-extract
Same as -extract(0,0,72,72,13,5), but also creates a default images.txt.

-help: Shows this help

"
								,Settings.Lm1Width,Settings.Lm1Height);
						}
						else
						{
							MessageBox.Show(string.Format(
@"
COMMAND-LINE ARGUMENTS

-extract([offsetX],[offsetY],[imageSizeX],[imageSizeY],[numImagesX],[numImagesY])
Extracts parts of the map in .png files.
Blocks are groups of 32x32 pixels. There are {0}x{1} blocks in lightmap1.
offsetX, offsetY: The top-left image's offset from the top-left of the map in blocks.
imageSizeX, imageSizeY: The size of each image you want to extract.
numImagesX, numImagesY: How many images to extract in the x and y directions.
Warning: Extracting too much could lead to running out of memory and then crashing.
Note that there cannot be any spaces.

-extract
Same as -extract(0,0,72,72,13,5), but also creates a default images.txt.

-help: Shows this help

"
							, Settings.Lm1Width, Settings.Lm1Height), 
							"MapViewer v" + AssemblyEx.GetVersion() + " help", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						}
					}

					//Extract the whole map in default-sized images
					if (s.Length == 8 && s == "-extract")
					{
						// Only the exact lowercase -extract reaches here; longer arguments that
						// begin with -extract go to the next branch.
						Global.Log.WriteLine("Extracting from command -extract");

						if (!Directory.Exists(Shared.ExportedMapsDirectory))
						{
							Directory.CreateDirectory(Shared.ExportedMapsDirectory);
							Global.Log.WriteLine("Successfully created exported maps directory");
						}

						//Create default images.txt for importing
						int numImages = Settings.HasFourLightmaps ? 8 : 4;
						// images.txt gets numImages × numImages lines of name;blockX;blockY, with
						// positions stepped by the smallest lightmap's size. With four lightmaps
						// numImages is 8, giving 64 lines. If SmallestLmWidth and SmallestLmHeight
						// were 72, x = 2 and y = 1 would write map_144_72.png;144;72.
						using (StreamWriter sw = new StreamWriter(Path.Combine(Shared.ExportedMapsDirectory, Global.ImageListingPath)))
						{
							for (int x = 0; x < numImages; x++)
							{
								for (int y = 0; y < numImages; y++)
								{
									int blockX = x * Settings.SmallestLmWidth;
									int blockY = y * Settings.SmallestLmHeight;
									sw.WriteLine("map_{0}_{1}.png;{0};{1}", blockX, blockY);
								}
							}
						}
						Global.Log.WriteLine("Successfully created default images.txt");

						// The same grid is then extracted from offset 0, so each listed position
						// matches the xtotal and ytotal that ExtractImages puts in its file names.
						ExtractImages(0, 0, Settings.SmallestLmWidth, Settings.SmallestLmHeight, numImages, numImages);
					}

					//Extract specified
					if (s.Length > 8 && s.Substring(0, 8).ToLower() == "-extract")
					{
						Global.Log.WriteLine("Ordered to do specific extract");

						//Strip away "extract"
						string input = s;
						// Removes the eight characters of -extract, leaving the parameter list.
						input = input.Substring(8);

						//Strip away brackets
						FastString.ChangeTrim(input, new[] { '(', ')' });

						//Create split string
						string[] parameterStrings = input.Split(',');

						//Parse
						int offsetX = int.Parse(parameterStrings[0]);
						// Fewer than six comma-separated pieces, or a piece that is not an
						// integer, throws here. OnStartup's catch then logs the error and shuts
						// down. Pieces after the sixth are ignored.
						int offsetY = int.Parse(parameterStrings[1]);
						int imageSizeX = int.Parse(parameterStrings[2]);
						int imageSizeY = int.Parse(parameterStrings[3]);
						int numImagesX = int.Parse(parameterStrings[4]);
						int numImagesY = int.Parse(parameterStrings[5]);

						Global.Log.WriteLine("Parse of arguments successful.");

						// CreateDirectory does nothing when the folder already exists, so no
						// existence check is needed.
						Directory.CreateDirectory(Shared.ExportedMapsDirectory);

						ExtractImages(offsetX, offsetY, imageSizeX, imageSizeY, numImagesX, numImagesY);
					}
				}

				Global.Log.WriteLine("All arguments have been processed, and now exiting.");
				Shutdown();
			}
			else
			{
				Global.Log.WriteLine("Since there were no arguments, now starting normally");
			}
		}

		/// <summary>
		/// Helper function when extracting images. Offset is in blocks not pixels, where a block is 32x32 pixels
		/// </summary>
		/// <param name="offsetX"></param>
		/// <param name="offsetY"></param>
		/// <param name="imageSizeX"></param>
		/// <param name="imageSizeY"></param>
		/// <param name="numImagesX"></param>
		/// <param name="numImagesY"></param>
		private static void ExtractImages(int offsetX, int offsetY, int imageSizeX, int imageSizeY, int numImagesX, int numImagesY)
		{
			Global.Log.WriteLine("Extracting images with following parameters: OffsetX={0} OffsetY={1} ImageSizeX={2} ImageSizeY={3} NumImagesX={4} NumImagesY={5}", offsetX, offsetY, imageSizeX, imageSizeY, numImagesX, numImagesY);
			// Lightmap1 and its tile data are loaded once and reused for every image in the grid.
			Lightmap lm1 = new Lightmap(LightmapOptions.LightMap1, Settings.GamePath + @"\map");
			Global.Log.WriteLine("Lightmap1 successfully loaded.");
			lm1.LoadTileData();
			Global.Log.WriteLine("Lightmap1 tile data successfully loaded");

			//Do all the extraction
			for (int x = 0; x < numImagesX; x++)
			{
				for (int y = 0; y < numImagesY; y++)
				{
					// Each grid step moves one image size from the offset. For example, offset 10,
					// size 72 and x = 2 give xtotal 154.
					int xtotal = offsetX + (x * imageSizeX);
					int ytotal = offsetY + (y * imageSizeY);
					Rectangle r = new Rectangle(xtotal, ytotal, imageSizeX, imageSizeY);
					//Check bounds
					if ((r.X >= Settings.Lm1Width) || (r.Y >= Settings.Lm1Height))
					{
						// An image whose top-left corner lies on or past the map's right or bottom
						// edge is skipped entirely.
						continue;
					}

					//More bounds. Cut off what lies past the map's edges
					if (r.Right > Settings.Lm1Width)
					{
						// Clips the rectangle to the map. With Lm1Width 500, xtotal 432 and width
						// 72, Right is 504, so Width becomes 68.
						r.Width = Settings.Lm1Width - r.X;
					}

					if (r.Bottom > Settings.Lm1Height)
					{
						r.Height = Settings.Lm1Height - r.Y;
					}




					// Only the tiles image below uses the clipped rectangle r; these messages and
					// the other three layers use the requested offset and size.
					Console.WriteLine("Doing the following image: Offset=({0},{1}), Size=({2},{3})", xtotal, ytotal, imageSizeX, imageSizeY);
					Global.Log.WriteLine("Doing the following image: Offset=({0},{1}), Size=({2},{3})", xtotal, ytotal, imageSizeX, imageSizeY);




					//Do colorscales layer
					Console.Write("Extracting grayscale image...");
					Global.Log.WriteLine("Extracting grayscale image.");
					Bitmap b = lm1.GetTrueGrayscaleLayer(xtotal, ytotal, imageSizeX, imageSizeY, false).InternalBitmap;
					// Every layer is saved as map_{xtotal}_{ytotal}.{layer}.png in the export
					// folder, so all layers of one grid cell share a prefix.
					b.Save(string.Format(@"{2}\map_{0}_{1}.colorscales.png", xtotal, ytotal, Shared.ExportedMapsDirectory), System.Drawing.Imaging.ImageFormat.Png);
					// Disposing the bitmap right after saving frees its memory before the next
					// layer is built.
					b.Dispose();
					Console.WriteLine("Done!");

					//Do the province ownership graphics
					Console.Write("Extracting province ownership image...");
					Global.Log.WriteLine("Extracting id image.");
					b = lm1.GetColoring<RgbData>(xtotal, ytotal, imageSizeX, imageSizeY, Lightmap.ColorByProvinceId, false).InternalBitmap;
					b.Save(string.Format(@"{2}\map_{0}_{1}.ProvID.png", xtotal, ytotal, Shared.ExportedMapsDirectory), System.Drawing.Imaging.ImageFormat.Png);
					b.Dispose();
					Console.WriteLine("Done!");



					//Do the tiles image
					Console.Write("Creating tiles image...");
					Global.Log.WriteLine("Extracting tiles image.");
					ImageData<ArgbData> tilesImage = lm1.CreateTilesImage(r.X, r.Y, r.Width, r.Height);
					// No tiles file is written for a cell when RegionIsTransparent returns true.
					if (!tilesImage.RegionIsTransparent())
					{
						tilesImage.InternalBitmap.Data.Save(string.Format(@"{2}\map_{0}_{1}.tiles.png", xtotal, ytotal, Shared.ExportedMapsDirectory), ImageFormat.Png);
					}
					Console.WriteLine("Done!");




					//Do the borders
					Console.Write("Extracting borders...");
					Global.Log.WriteLine("Extracting border image.");
					ImageData<ArgbData> borders = lm1.GetBorderLayer(xtotal, ytotal, imageSizeX, imageSizeY);
					// GetBorderLayer can return null, and then no borders file is written for this
					// cell.
					if (borders != null)
					{
						borders.InternalBitmap.Data.Save(string.Format(@"{2}\map_{0}_{1}.borders.png", xtotal, ytotal, Shared.ExportedMapsDirectory), ImageFormat.Png);
						borders.InternalBitmap.Data.Dispose();
					}
					Console.WriteLine("Done!");


					Console.WriteLine();
				}

				// Collecting after each column reclaims the images built for it. The second
				// Collect frees objects whose finalizers ran during the wait.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
			}
		}

		//This is here just because Main() is here
		[System.Diagnostics.DebuggerNonUserCode()]
		public void InitializeComponent()
		{
			this.StartupUri = new System.Uri("Display.xaml", System.UriKind.Relative);

		}

	}
}
