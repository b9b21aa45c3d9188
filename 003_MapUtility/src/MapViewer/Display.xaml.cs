/*
 * Displays one window of a game lightmap in WPF and exports that window to PNG files. Zoom picks
 * which lightmap table is loaded, and XShift and YShift pick which baseWidth by baseHeight window
 * of cells in that table is shown. Button_Click loads and caches a Lightmap, renders either
 * colorscale or province-id coloring into the viewer, and then refreshes the tile and grid
 * overlays on top of it. Window_Loaded must run before any of this, because it sets the base size,
 * the colorscale list, the DataContext and the sizes of the stacked image controls. The cached
 * lightmap, the two reusable overlay bitmaps and the static Lightmap.Scales are the state these
 * handlers share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using CoreLib.Graphics;
using CoreLib.Io;
using MapUtility;

//
// Class: Display
//
// Description: Used to mess around with lightmaps and other map data.
// 
namespace MapViewer
{
    public partial class Display : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Size of the visible window in lightmap cells, the same at every zoom. It is set once in
        /// Window_Loaded from the smallest lightmap's dimensions.
        /// </summary>
        private int baseWidth;
        private int baseHeight;
        /// <summary>
        /// One-based zoom level, from 1 up to the zoom slider's maximum of 3 or 4.
        /// </summary>
        private int zoom;
        /// <summary>
        /// Index of the window along the x axis. The first cell shown is xShift * baseWidth; for
        /// example, a baseWidth of 10 and an xShift of 2 start the window at cell 20.
        /// </summary>
        private int xShift;
        private int yShift;
        private bool useColorscales;
        private bool showTiles;
        private bool showGrid;

        /// <summary>
        /// Drawing resources are static, so every Display shares one instance of each.
        /// </summary>
        private static Font font = new Font("Times New Roman", 11);
        private static SolidBrush ColorBrush = new SolidBrush(Color.Black);
        private static SolidBrush TransparentBrush = new SolidBrush(Color.Transparent);
        private static Pen LinePen = new Pen(Color.Black);

        private List<MapUtility.Colorscales.Color> colorscales;

        /// <summary>
        /// Cached lightmap, reused across clicks until the zoom maps to a different LightmapOptions
        /// value.
        /// </summary>
        private MapUtility.Lightmap light;

        /// <summary>
        /// Overlay bitmaps are allocated on first use at baseWidth*BlockWidth by
        /// baseHeight*BlockHeight pixels and then redrawn in place.
        /// </summary>
        private ImageData<ArgbData> gridBmp;

        private ImageData<ArgbData> tilesBmp;

        #region Properties

        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public int Zoom
        {
            get { return zoom; }
            set { zoom = value; OnPropertyChanged("Zoom"); }
        }

        public int XShift
        {
            get { return xShift; }
            set { xShift = value; OnPropertyChanged("XShift"); }
        }

        public int YShift
        {
            get { return yShift; }
            set { yShift = value; OnPropertyChanged("YShift"); }
        }

        public bool UseColorscales
        {
            get { return useColorscales; }
            set { if (useColorscales != value) { useColorscales = value; OnPropertyChanged("useColorscales"); } }
        }

        public bool ShowTiles
        {
            get { return showTiles; }
            set { if (showTiles != value) { showTiles = value; OnPropertyChanged("showTiles"); } }
        }

        public bool ShowGrid
        {
            get { return showGrid; }
            set { if (showGrid != value) { showGrid = value; OnPropertyChanged("ShowGrid"); } }
        }

        public List<MapUtility.Colorscales.Color> Colorscales
        {
            get { return colorscales; }
            set { colorscales = value; }
        }

        /// <summary>
        /// Reads and writes the static Lightmap.Scales, so the selected colorscale applies to every
        /// Lightmap in the process, not just this window's.
        /// </summary>
        public MapUtility.Colorscales.Color SelectedColor
        {
            get { return Lightmap.Scales; }
            set { if (Lightmap.Scales != value) { Lightmap.Scales = value; OnPropertyChanged("Colorscales"); } }
        }

        /// <summary>
        /// Maps the zoom to a lightmap table, with zoom 1 the smallest. With four lightmaps, zoom 1
        /// gives LightMap4 and zoom 4 gives LightMap1. Otherwise the level is shifted up by one, so
        /// zoom 1 gives LightMap3 and zoom 3 gives LightMap1. A shifted value of 5 or more throws.
        /// </summary>
        private LightmapOptions SelectedOption
        {
            get
            {
                int zoomLevel = zoom;
                if (!MapUtility.Settings.HasFourLightmaps) zoomLevel++;
                switch (zoomLevel)
                {
                    case 1:
                        return LightmapOptions.LightMap4;
                    case 2:
                        return LightmapOptions.LightMap3;
                    case 3:
                        return LightmapOptions.LightMap2;
                    case 4:
                        return LightmapOptions.LightMap1;
                    default:
                        throw new Exception("Lightmap zoom out of range");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public Display()
        {
            Global.Log.WriteLine("In Display .ctor()");

            InitializeComponent();

            Global.Log.WriteLine("Exiting Display .ctor()");
        }

        /// <summary>
        /// Clears the current image first, so the viewer stays empty if loading or rendering
        /// throws.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            viewer.Source = null;

            // Builds a new Lightmap only when none is loaded or when the zoom now selects a
            // different table; panning at the same zoom reuses the loaded data.
            if (light == null || light.options != SelectedOption)
            {
                string gameDir = MapUtility.Settings.GamePath;
                Global.Log.Write("Loading {0} at {1}", SelectedOption, gameDir + "\\map");
                light = new Lightmap(SelectedOption, gameDir + "\\map");
                Global.Log.WriteLine(" ...And successful!");
            }

            Global.Log.WriteLine("xShift={0} baseWidth={1} yShift={2} baseHeight={3}", XShift, baseWidth, YShift, baseHeight);
            if (UseColorscales)
            {
                Global.Log.WriteLine("Using colorscales");
                // Cell offsets are the shift times the window size, so each slider step moves by
                // exactly one window without overlap.
                viewer.Source = Lightmap.Convert(light.GetTrueColoredGrayscaleLayer(xShift * baseWidth, yShift * baseHeight, baseWidth, baseHeight));
            }
            else
            {
                Global.Log.WriteLine("Using ID map");
                viewer.Source = Lightmap.Convert(light.GetColoring(xShift * baseWidth, yShift * baseHeight, baseWidth, baseHeight, Lightmap.ColorByProvinceId));
            }

            // Tile data is loaded here before the overlays are refreshed; UpdateTiles loads it
            // again when it runs past its early returns.
            light.LoadTileData();

            UpdateTiles();

            UpdateGrid();
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // At zoom n there are 2^(n-1) windows per axis, so the largest shift is 2^(n-1) -
                // 1. For example, zoom 3 gives 4 windows and shifts from 0 to 3, while zoom 1
                // gives 0, which is why the sliders are collapsed there.
                sliderX.Maximum = sliderY.Maximum = (1 << (Zoom - 1)) - 1;
                if (zoom == 1)
                {
                    sliderX.Visibility = Visibility.Collapsed;
                    sliderY.Visibility = Visibility.Collapsed;
                }
                else
                {
                    sliderX.Visibility = Visibility.Visible;
                    sliderY.Visibility = Visibility.Visible;
                }
                // Clamps the shifts when zooming out, so the window never starts beyond the new
                // table's extent.
                if (XShift > sliderX.Maximum) XShift = (int)sliderX.Maximum;
                if (YShift > sliderY.Maximum) YShift = (int)sliderY.Maximum;
            }
            catch (NullReferenceException)
            {
            }
        }

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox combo = sender as System.Windows.Controls.ComboBox;

            // A null selection leaves the current colorscale unchanged.
            if (combo.SelectedItem == null)
                return;

            SelectedColor = combo.SelectedItem as MapUtility.Colorscales.Color;
        }

        /// <summary>
        /// Writes the displayed window as up to four PNGs into Shared.ExportedMapsDirectory, named
        /// by zoom and cell offset. For example, zoom 3 with a baseWidth and baseHeight of 10 and
        /// shifts (1,2) produces Zoom_3_10_20.colorscales.png and the matching ProvID, borders and
        /// tiles files.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!System.IO.Directory.Exists(Shared.ExportedMapsDirectory))
                System.IO.Directory.CreateDirectory(Shared.ExportedMapsDirectory);

            // Export uses the lightmap loaded by the last button click, so the user must click
            // that button at least once first.
            if (light == null)
            {
                MessageBox.Show("You must first load a lightmap! Simply choosing the options is not enough.");
                return;
            }

            if (light.options != LightmapOptions.LightMap1)
            {
                if (MessageBox.Show("Exporting anything but the deepest zoom is pointless, because the editor will automaticallyresize the .psd files, so there is no need to make any .psd files for anything but the deepest zoom. Are you sure that you want to perform this wasteful operation?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    return;
            }

            // Answering Yes continues the export without ids.csv.
            if (!System.IO.File.Exists(IdToColor.IdMapPath))
            {
                if (MessageBox.Show("There must be a file ids.csv in this folder. See the Map Editor specs for details. Do you want to use the default?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    return;
            }

            Bitmap grayscaleBitmap = light.GetTrueGrayscaleLayer(baseWidth * xShift, baseHeight * yShift, baseWidth, baseHeight, false).InternalBitmap.Data;

            grayscaleBitmap.Save(string.Format(@"{3}\Zoom_{0}_{1}_{2}.colorscales.png", zoom, baseWidth * xShift, baseHeight * yShift, Shared.ExportedMapsDirectory), System.Drawing.Imaging.ImageFormat.Png);

            Bitmap idBitmap = light.GetColoring(baseWidth * xShift, baseHeight * yShift, baseWidth, baseHeight, Lightmap.ColorByProvinceId, false).InternalBitmap.Data;

            idBitmap.Save(string.Format(@"{3}\Zoom_{0}_{1}_{2}.ProvID.png", zoom, baseWidth * xShift, baseHeight * yShift, Shared.ExportedMapsDirectory), System.Drawing.Imaging.ImageFormat.Png);

            ImageData<ArgbData> borders = light.GetBorderLayer(baseWidth * xShift, baseHeight * yShift, baseWidth, baseHeight);
            // The borders file is written only when GetBorderLayer returns an image.
            if (borders != null)
            {
                borders.InternalBitmap.Data.Save(string.Format(@"{3}\Zoom_{0}_{1}_{2}.borders.png", zoom, baseWidth * xShift, baseHeight * yShift, Shared.ExportedMapsDirectory), System.Drawing.Imaging.ImageFormat.Png);
            }

            ImageData<ArgbData> tiles = light.CreateTilesImage(baseWidth * xShift, baseHeight * yShift, baseWidth, baseHeight);
            // The tiles file is skipped when the tile image is fully transparent, so empty
            // overlays produce no file.
            if (!tiles.RegionIsTransparent())
            {
                tiles.InternalBitmap.Data.Save(string.Format(@"{3}\Zoom_{0}_{1}_{2}.tiles.png", zoom, baseWidth * xShift, baseHeight * yShift, Shared.ExportedMapsDirectory), System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Exits the process without continuing when lightmap1.tbl is missing under GamePath.
            // The log is flushed first so the searched path is saved before Kill.
            if (!System.IO.File.Exists(MapUtility.Settings.GamePath + "\\map\\lightmap1.tbl"))
            {
                MessageBox.Show("Lightmap1.tbl was not found. Check that GamePath in settings.txt is correct.\r\nThe program will now exit.");
                Global.Log.WriteLine("Since lightmap1.tbl not found, now exiting. Searched path: " + MapUtility.Settings.GamePath + "\\map\\lightmap1.tbl");
                Global.Log.Flush();
                Process.GetCurrentProcess().Kill();
            }

            Global.Log.Write("Loading colorscales...");

            // This list backs the Colorscales property, which bindings read after DataContext is
            // set below; Plain is first and is also the initial selection.
            colorscales = new List<MapUtility.Colorscales.Color>();
            colorscales.Add(Lightmap.Colorscales.Plain);
            colorscales.Add(Lightmap.Colorscales.Black);
            colorscales.Add(Lightmap.Colorscales.Blue);
            colorscales.Add(Lightmap.Colorscales.Border);
            colorscales.Add(Lightmap.Colorscales.BorderOutline);
            colorscales.Add(Lightmap.Colorscales.Brown);
            colorscales.Add(Lightmap.Colorscales.DarkBlue);
            colorscales.Add(Lightmap.Colorscales.DarkBrown);
            colorscales.Add(Lightmap.Colorscales.DarkGray);
            colorscales.Add(Lightmap.Colorscales.DarkGreen);
            colorscales.Add(Lightmap.Colorscales.DarkOrange);
            colorscales.Add(Lightmap.Colorscales.DarkRed);
            colorscales.Add(Lightmap.Colorscales.DarkYellow);
            colorscales.Add(Lightmap.Colorscales.Gray);
            colorscales.Add(Lightmap.Colorscales.Green);
            colorscales.Add(Lightmap.Colorscales.LightBlue);
            colorscales.Add(Lightmap.Colorscales.LightBrown);
            colorscales.Add(Lightmap.Colorscales.LightGray);
            colorscales.Add(Lightmap.Colorscales.LightGreen);
            colorscales.Add(Lightmap.Colorscales.LightOrange);
            colorscales.Add(Lightmap.Colorscales.LightRed);
            colorscales.Add(Lightmap.Colorscales.LightYellow);
            colorscales.Add(Lightmap.Colorscales.Orange);
            colorscales.Add(Lightmap.Colorscales.Red);
            colorscales.Add(Lightmap.Colorscales.Water);
            colorscales.Add(Lightmap.Colorscales.White);
            colorscales.Add(Lightmap.Colorscales.Yellow);

            SelectedColor = Lightmap.Colorscales.Plain;

            Global.Log.WriteLine("And successful!");

            // Assigned to the field so no notification is raised; bindings pick up the value when
            // DataContext is set on the next line.
            zoom = 1;

            DataContext = this;

            // The base window size is the size of the smallest lightmap, so zoom 1 shows the whole
            // map in one window. Each deeper zoom doubles the window count per axis.
            if (MapUtility.Settings.HasFourLightmaps)
            {
                sldZoom.Maximum = 4;
                baseWidth = MapUtility.Settings.Lm4Width;
                baseHeight = MapUtility.Settings.Lm4Height;
            }
            else
            {
                sldZoom.Maximum = 3;
                baseWidth = MapUtility.Settings.Lm3Width;
                baseHeight = MapUtility.Settings.Lm3Height;
            }

            this.Title = "MapViewer v" + CoreLib.AssemblyEx.GetVersion();

            // The viewer, the two overlay layers and the base view are sized identically so they
            // stack pixel for pixel. Each cell takes BlockWidth by BlockHeight pixels.
            viewer.Width = tilesViewer.Width = gridViewer.Width = baseView.Width = baseWidth * Global.BlockWidth;
            viewer.Height = tilesViewer.Height = gridViewer.Height = baseView.Height = baseHeight * Global.BlockHeight;

            sliderY.Maximum = sliderX.Maximum = (1 << (Zoom - 1)) - 1;
            // Hidden rather than Collapsed at start; Slider_ValueChanged switches to Collapsed or
            // Visible afterwards.
            sliderX.Visibility = sliderY.Visibility = Visibility.Hidden;
        }

        private void UpdateGrid()
        {
            Global.Log.WriteLine("Updating grid");
            if (gridBmp == null)
            {
                gridBmp = new ImageData<ArgbData>(baseWidth * Global.BlockWidth, baseHeight * Global.BlockHeight);
            }

            // When the grid box is unchecked, nothing is redrawn and gridViewer keeps whatever
            // source it already had.
            if (chkShowGrid.IsChecked.Value)
            {
                // Clears to transparent first so lines and labels from the previous shift do not
                // remain.
                gridBmp.FillRectangle(0, 0, gridBmp.Width, gridBmp.Height, ArgbData.Transparent);
                using (Graphics g = Graphics.FromImage((Bitmap)gridBmp.InternalBitmap))
                {
                    for (int i = 0; i < baseWidth; i++)
                    {
                        g.DrawLine(LinePen, i * Global.BlockWidth, 0, i * Global.BlockWidth, baseHeight * Global.BlockHeight);
                    }
                    for (int i = 0; i < baseHeight; i++)
                    {
                        g.DrawLine(LinePen, 0, i * Global.BlockHeight, baseWidth * Global.BlockWidth, i * Global.BlockHeight);
                    }
                    // Column labels are absolute cell indices. With a baseWidth of 10 and an
                    // XShift of 2 they read 20 to 29 along the top edge.
                    int x = baseWidth * XShift;
                    for (int i = 0; i < baseWidth; i++)
                    {
                        g.DrawString(x.ToString(), font, ColorBrush, i * Global.BlockWidth, 0);
                        x++;
                    }
                    x = baseHeight * YShift;
                    // The first row label is drawn at y 16, below the column label that shares the
                    // top-left cell; the remaining rows are labelled at their top edge.
                    g.DrawString(x.ToString(), font, ColorBrush, 0, 16);
                    x++;
                    for (int i = 1; i < baseHeight; i++)
                    {
                        g.DrawString(x.ToString(), font, ColorBrush, 0, i * Global.BlockHeight);
                        x++;
                    }
                }

                gridViewer.Source = Lightmap.Convert(gridBmp);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateGrid();
        }

        private void UpdateTiles()
        {
            Global.Log.WriteLine("Updating tiles");
            // Tiles are drawn only at zoom 2: that zoom selects LightMap3 with four lightmaps and
            // LightMap2 without, which is exactly the option checked here.
            if (light == null)
                return;
            if (SelectedOption != (MapUtility.Settings.HasFourLightmaps ? LightmapOptions.LightMap3 : LightmapOptions.LightMap2))
                return;

            if (tilesBmp == null)
            {
                tilesBmp = new ImageData<ArgbData>(baseWidth * Global.BlockWidth, baseHeight * Global.BlockHeight);
            }

            light.LoadTileData();

            if (chkShowTiles.IsChecked.Value)
            {
                // Draws into the reused tilesBmp for the same cell window as the main view.
                tilesViewer.Source = Lightmap.Convert(light.CreateTilesImage(XShift * baseWidth, YShift * baseHeight, baseWidth, baseHeight, tilesBmp));
            }
        }

        private void chkShowTiles_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTiles();
        }
    }
}
