/*
 * Fills a canvas with a grid of identical hex tile images when New Map is chosen. DrawMap clears
 * the canvas, sizes it, then places each tile at absolute coordinates, shifting odd rows right by
 * half a tile so the rows interlock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.CodeDom.Compiler;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace MapMaker
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void mnuNewMap_Click(object sender, RoutedEventArgs e)
        {
            DrawMap(10, 20, cnvMap);
        }

        private void DrawMap(int width, int height, Canvas canvas)
        {
            int hexWidth = 132;
            int hexHeight = 78;

            canvas.Children.Clear();
            // The extra half tile leaves room for the shifted odd rows: 10 columns give 10.5 × 132
            // = 1386.
            canvas.Width = (width + 0.5D) * hexWidth;
            // Rows step down by half a tile height, so 20 rows need 21 × 39 = 819.
            canvas.Height = (height + 1) * (hexHeight / 2);

            string BasePath = "pack://application:,,,/images/";
            string ImagePath = BasePath + "gras.png";
            for(int row = 0; row < height; ++row)
            {
                for(int col = 0; col < width; ++col )
                {
                    int x = hexWidth * col;
                    // For example, row 3, column 2 lands at x = 264 + 66 = 330 and y = 117.
                    if (row % 2 != 0)
                        x += hexWidth / 2;
                    int y = (hexHeight / 2) * row;
                    
                    Image hexImage = new Image()
                    {
                        Source = new BitmapImage(new System.Uri(ImagePath))
                    };
                    canvas.Children.Add(hexImage);
                    Canvas.SetLeft(hexImage, x);
                    Canvas.SetTop(hexImage, y);
                }
            }
        }
    }
}
