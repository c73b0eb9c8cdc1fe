/*
 * Lists the plist encodings a caller can choose between, starting with Auto.
 */
namespace PlistCS
{
    public enum plistType
    {
        Auto,
        Binary,
        Xml
    }
}
