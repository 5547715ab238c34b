/*
 * Enums for source location and language, and a struct pairing text with a not-Korean flag.
 */
namespace ArteryGearTranslator
{
    enum ESrcLoc
    {
        CN,
        JAP
    }
    enum ELangType
    {
        CN,
        JAP,
        KOR,
        Unknown
    }

    struct KORChecked
    {
        public string PlotContent;
        public bool bIsNotKorean;
    }
}
