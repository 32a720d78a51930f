/*
 * Named integer ids for input categories, used wherever an int category is expected.
 */
namespace RewiredConsts {
    public static class Category {
        public const int Default = 0;
        public const int System = 1;
        public const int UI = 2;
        public const int Piano = 4;
    }
}
