/*
 * Holds values that SelectController reads through Program.sysSystem: the chip width, used as the
 * pixel size of a tile on both axes, and the main map form.
 */
namespace MapMaker
{
    class SystemMain
    {
        public int intChipWidth { get; set; }
        
        // ********************************
        // *			フォーム			*
        // ********************************
        public frmMapMain frmMapMainInstance;
        // ********************************
        // *			コンストラクタ		*
        // ********************************
       public SystemMain(int  i_intChipWidth, int i_intMapRowNum, int i_intMapColNum)
        {
            intChipWidth = i_intChipWidth;
        }
    }
}
