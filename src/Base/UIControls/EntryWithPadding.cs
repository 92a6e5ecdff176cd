/*
 * Entry subclass that carries four per-side padding values as plain properties.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    public class EntryWithPadding : Entry
    {
        public int PaddingLeft { get; set; }
        public int PaddingTop { get; set; }
        public int PaddingRight { get; set; }
        public int PaddingBottom { get; set; }

        /// <summary>
        /// A call of new EntryWithPadding() binds to this constructor, not the optional-parameter
        /// one, so all four paddings stay 0 rather than -1.
        /// </summary>
        public EntryWithPadding()
        {
        }
        public EntryWithPadding(int pLeft = -1, int pTop = -1, int pRight = -1, int pBottom = -1)
        {
            PaddingLeft = pLeft;
            PaddingTop = pTop;
            PaddingRight = pRight;
            PaddingBottom = pBottom;
        }

    }
}
