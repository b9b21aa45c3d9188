/*
 * Loads a chip sheet from a file path and keeps two images: the colour one as loaded and a gray
 * copy made by drawing it through a ColorMatrix.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace MapMaker
{
    public class MapChipsImg
    {
        public string strPath { get; set; }
        public Image imgColorful { get; set; }
        public Image imgGray { get; set; }
        public MapChipsImg(string i_strPath)
        {
            this.strPath = i_strPath;
            this.imgColorful = Image.FromFile(i_strPath);
            // The gray copy is built at once from the loaded colour image and keeps its width and
            // height.
            this.imgGray = CreateGrayImage(this.imgColorful);
        }

        private Image CreateGrayImage(Image i_imgImg)
        {
            //指定されたImageのサイズでImageオブジェクトを作成
            Image canvas = new Bitmap(i_imgImg.Width, i_imgImg.Height);
            //ImageオブジェクトのGraphicsオブジェクトを作成
            Graphics g = Graphics.FromImage(canvas);

            //ColorMatrixクラスを使って、カラー画像をモノクロにする
            ColorMatrix cm = new ColorMatrix(
                new float[][]{
                    new float[]{0.5f, 0.5f, 0.5f, 0, 0},
                    new float[]{0.5f, 0.5f, 0.5f, 0, 0},
                    new float[]{0.5f, 0.5f, 0.5f, 0, 0},
                    new float[]{0, 0, 0, 1, 0},
                    new float[]{0, 0, 0, 0, 1}
                });
            // With every colour weight at 0.5, each output channel is half of R + G + B, so (0.2,
            // 0.4, 0.6) becomes 0.6 in all three and bright pixels clip to white; alpha passes
            // through unchanged.
            ImageAttributes ia = new ImageAttributes();
            ia.SetColorMatrix(cm);

            //Imageオブジェクトのサイズを取得し、画像を描く
            g.DrawImage(i_imgImg,
                new Rectangle(0, 0, i_imgImg.Width, i_imgImg.Height),
                0, 0, i_imgImg.Width, i_imgImg.Height,
                GraphicsUnit.Pixel,
                ia);

            //リソースを解放
            g.Dispose();
            // Only the drawing tools are released; the returned bitmap belongs to the caller.
            ia.Dispose();

            return canvas;
        }
    }
}
