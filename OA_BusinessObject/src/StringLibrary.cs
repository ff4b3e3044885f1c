// StringLibrary: interface texts taken by number and by the interface language (DataBase.CurrentUILanguage).
namespace OA_BusinessObject
{
    public static class StringLibrary
    {
        public static readonly string[,] LibraryString = new string[18, 1];

        static StringLibrary()
        {
            LibraryString[17, 0] = "Can not get data!";
        }
    }
}
