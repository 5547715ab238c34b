/*
 * Holds one validation pair of source and destination text, both empty by default.
 */
namespace ArteryGearTranslator
{
    class ValidationText
    {
        public string Src = "";
        public string Dst = "";

        public ValidationText()
        {

        }
        public ValidationText(string InSrc, string InDst)
        {
            Src = InSrc;
            Dst = InDst;
        }
    }
}
