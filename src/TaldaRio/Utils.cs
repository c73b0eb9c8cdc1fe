/*
 * Collects static helpers for a Unity game: object unloading and destruction, enum and string
 * conversion, float math, path building, directory walking, file reading and writing, timestamps,
 * texture loading, webview popups, support mail and reflection lookups. Most helpers are
 * independent. The path helpers build on JoinPaths, and the directory creation and listing helpers
 * build on those. The file readers and writers log failures through PSLog and return null or false
 * rather than throwing, except where noted. The popup helpers find the current scene through the
 * GameController singleton, and the campaign open and retrieve pair share one popup tag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Text;

using TalsaVik.Actors.Campaign;
using TaldaRio.Extensions;

using UnityEngine;

namespace TaldaRio {

    public static class Utils {
        /// <summary>
        /// Culture-invariant, case-insensitive comparison mode for callers that want one shared
        /// default.
        /// </summary>
        public const StringComparison DEFAULT_IGNORE_CASE = StringComparison.InvariantCultureIgnoreCase;

        /// <summary>
        /// Full turn in radians (2π); PI_HALF below is a quarter turn.
        /// </summary>
        public const float PI_2  = 2f * Mathf.PI;
        public const float PI_HALF  = Mathf.PI / 2f;

        /// <summary>
        /// Reads and writes the system clipboard through Unity's GUIUtility.systemCopyBuffer.
        /// </summary>
        public static string ClipBoard {
            get { return GUIUtility.systemCopyBuffer; }
            set { GUIUtility.systemCopyBuffer = value; }
        }

        /// <summary>
        /// Returns a new random GUID in its default string form: 36 characters, hyphenated.
        /// </summary>
        public static string GenerateUUID() {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Builds a readable label for the destroy and unload logs. A GameObject gives its
        /// hierarchy path, an AudioSource gives its path plus clip name, and anything else gives
        /// obj.name.
        /// </summary>
        static string GetDisplayName(UnityEngine.Object obj) {
            // Unity's overloaded == treats destroyed objects as null too, so they print as "null"
            // here.
            if (obj == null) return "null";
            GameObject gobj = obj as GameObject;
            if (gobj != null) {
                return Extensions.MiscExt.GetGameObjectPath(gobj);
            }
            AudioSource source = obj as AudioSource;
            if (source != null) {
                return string.Format("{0}:{1}", source.GetGameObjectPath(), source.clip != null ? source.clip.name : "No clip");
            }
            return obj.name;
        }

        /// <summary>
        /// Releases a loaded asset through Resources.UnloadAsset and returns true when it was
        /// handed off. Returns false for null, for any exception (which is logged), and for scene
        /// objects.
        /// </summary>
        public static bool Unload(this UnityEngine.Object obj)  {
            try {
                if (obj == null) {
                    return false;
                }
                // GameObjects, Components and AssetBundles are refused without logging; they must
                // go through Destroy or bundle unloading instead of UnloadAsset.
                if (obj is GameObject || obj is Component || obj is AssetBundle) {
                    return false;
                }
                // The label and type are supplied through a lambda, so GetDisplayName is called
                // from inside the logger rather than here.
                PSLog.L(CommonLogCategories.TrackDestroys, true)(PSLog.Format("Unload Obj {0} [{1}]"
                                                                              , () => {
                                                                                  return new object[]{GetDisplayName(obj), obj.GetType()};
                                                                              }));
                Resources.UnloadAsset(obj);
                return true;
            }
            catch(Exception e) {
                PSLog.F(CommonLogCategories.TrackDestroys, true, e)(PSLog.Format("Failed to unload obj"));
            }
            return false;
        }
        
        /// <summary>
        /// Schedules obj for destruction after time seconds (0 means end of the current frame) and
        /// returns true when it was scheduled. Returns false for null or already destroyed objects,
        /// or when an exception is logged.
        /// </summary>
        public static bool Destroy(this UnityEngine.Object obj, float time = 0.0f) {
            try {
                // Unity's implicit bool conversion is false for both null and destroyed objects,
                // so a second Destroy on the same object returns false.
                if (obj) {
                    PSLog.L(CommonLogCategories.TrackDestroys, true)(PSLog.Format("Destroy Obj {0} [{1}]"
                                                                                  , () => {
                                                                                      return new object[]{GetDisplayName(obj), obj.GetType()};
                                                                                  }));
                    UnityEngine.Object.Destroy(obj, time);
                    return true;
                }
            }
            catch(Exception e) {
                PSLog.F(CommonLogCategories.TrackDestroys, true, e)(PSLog.Format("Failed to destroy obj"));
            }
            return false;
        }

        /// <summary>
        /// Formats with the invariant culture, so 1.5f becomes "1.5" on every device locale, never
        /// "1,5".
        /// </summary>
        public static string SafeToString(this System.IFormattable obj) {
            return obj.ToString(null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Renders string elements as "[a, b]"; an empty list gives "[]". ToArray(typeof(string))
        /// throws InvalidCastException if any element is not a string.
        /// </summary>
        public static string ArrayListToString(ArrayList array) {
            return string.Format("[{0}]", string.Join(", ",(string[])array.ToArray(Type.GetType("System.String"))));
        }

        public static Color ColorWithAlpha(Color color, float alpha) {
            return new Color(color.r, color.g, color.b, alpha);
        }

        /// <summary>
        /// Exchanges the two objects' positions, either local (relative to each parent) or world,
        /// depending on local.
        /// </summary>
        public static void SwapPositions(GameObject a, GameObject b, bool local = true) {
            // a's position is saved before it is overwritten, so b can receive the old value.
            Vector3 pos = (local ? a.transform.localPosition : a.transform.position);
            if (local) {
                a.transform.localPosition = b.transform.localPosition;
                b.transform.localPosition = pos;
            }
            else {
                a.transform.position = b.transform.position;
                b.transform.position = pos;
            }
        }

        /// <summary>
        /// Swaps the objects' own active flags (activeSelf), not their effective state in the
        /// hierarchy.
        /// </summary>
        public static void SwapActive(GameObject a, GameObject b) {
            bool active = a.activeSelf;
            a.SetActive(b.activeSelf);
            b.SetActive(active);
        }

        /// <summary>
        /// Treats null and "" as equal: EqualsWithNull(null, "") is true. All other pairs use
        /// ordinal, case-sensitive string.Equals.
        /// </summary>
        public static bool EqualsWithNull(string a, string b) {
            return (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b)) || string.Equals(a, b);
        }

        /// <summary>
        /// Copies src[start..end) with end exclusive: ([a,b,c,d], 1, 3) gives [b,c]. end &lt; start
        /// gives a negative array size, which throws.
        /// </summary>
        public static T[] CopyOfRange<T>(T[] src, int start, int end){
            int len = end - start;
            T[] dest = new T[len];
            Array.Copy(src, start, dest, 0, len);
            return dest;
        }

        /// <summary>
        /// Floored modulo: the result takes the sign of b. FMod(-1, 3) = -1 - 3*floor(-0.333) = -1
        /// - 3*(-1) = 2, where the % operator would give -1. b == 0 yields NaN.
        /// </summary>
        public static float FMod(float a, float b) {
            return (a - (b * Mathf.Floor(a / b)));
        }

        /// <summary>
        /// Integer floored modulo through float: Mod(-7, 3) = -7 - 3*floor(-2.33) = -7 + 9 = 2.
        /// Inputs beyond 2^24 in magnitude lose precision in the float conversion.
        /// </summary>
        public static int Mod(int a, int b) {
            return (int)FMod(a, b);
        }

        /// <summary>
        /// Linear interpolation in double precision: alpha 0 gives a, 1 gives b. alpha is not
        /// clamped, so values outside 0..1 extrapolate.
        /// </summary>
        public static double Lerpd(double a, double b, float alpha) {
            return a * (1.0f - alpha) + b * alpha;
        }

        public static T EnumFromString<T>(string enumStr) {
            return (T)Enum.Parse(typeof(T), enumStr, true);
        }

        /// <summary>
        /// Case-insensitive parse that never throws on bad input. Null, empty or unknown names fall
        /// back to the first value Enum.GetValues returns; an enum with no members still throws
        /// from First().
        /// </summary>
        public static T EnumFromStringSafe<T>(this string enumStr) {
            try {
                return (T)Enum.Parse(typeof(T), enumStr, true);
            }
            catch {
                return Enum.GetValues(typeof(T)).Cast<T>().First();
            }
        }

        public static IEnumerable<T> GetValues<T>() {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
        
        public static string[] GetName<T>() {
            return Enum.GetNames(typeof(T));
        }
                
        /// <summary>
        /// Tests that every bit of lookingForFlag is set in value. Value 0b101 with flag 0b100
        /// gives true; with flag 0b110 it gives false. A zero flag is always present.
        /// </summary>
        public static bool IsEnumFlagPresent<T>(T value, T lookingForFlag) where T : struct {
            // Unboxing through object to int only succeeds for enums whose underlying type is int;
            // other underlying types throw InvalidCastException.
            int intValue = (int)(object)value;
            int intLookingForFlag = (int)(object)lookingForFlag;

            return (intValue & intLookingForFlag) == intLookingForFlag;
        }

        /// <summary>
        /// Lowercase extensions, with the dot, that FileNameFromURL keeps as is. Any other
        /// extension is replaced by ".png".
        /// </summary>
        public static readonly string[] IMAGE_EXTENSIONS = new string[] { ".png", ".jpg" };

        /// <summary>
        /// Turns both platform separator characters into '/'; ToSystemPath below converts only '/'
        /// back to the platform separator.
        /// </summary>
        public static string ToUnixPath(string path) {
            return path.Replace(System.IO.Path.DirectorySeparatorChar, '/').Replace(System.IO.Path.AltDirectorySeparatorChar, '/');
        }

        public static string ToSystemPath(string path) {
            return path.Replace('/', System.IO.Path.DirectorySeparatorChar);
        }

        static internal bool PathExists(string name) {
            return Directory.Exists(name) || File.Exists(name);
        }

        /// <summary>
        /// Joins path parts with separator, trimming leading separators from each part and dropping
        /// parts that end up empty. Trailing separators are not trimmed.
        /// </summary>
        public static string JoinPaths(char separator, string[] elements) {
            string sep = separator.ToString();
            // For separator '/' and ["/root", "/sub", "file.txt"], the trimmed parts are "root",
            // "sub", "file.txt", which join to "root/sub/file.txt".
            string joined = string.Join(sep, elements.Select<string, string>((string s) => s.TrimStart(separator)).Where<string>((string s) => !string.IsNullOrEmpty(s)).ToArray<string>());
            // One leading separator is restored when the first part had one, so the example above
            // becomes "/root/sub/file.txt". An empty array gives "".
            return (elements.Length > 0 && elements[0].StartsWith(separator.ToString()) ? (separator + joined) : joined);
        }

        // Combine path and filename in a UNIX style way (using / instead of \)
        public static string CombinePaths(params string[] paths) {
            // CombineURL below does the same join; both always use '/' regardless of platform.
            return JoinPaths('/', paths);
        }

        public static string CombineURL(params string[] paths) {
            return JoinPaths('/', paths);
        }

        /// <summary>
        /// Turns a URL into a flat, cache-style file name that always ends in an image extension.
        /// </summary>
        public static string FileNameFromURL(string url) {
            // Path.GetExtension includes everything after the last dot, so a query string stays
            // attached; hence the StartsWith test below instead of an equality test.
            string extension = Path.GetExtension(url).ToLowerInvariant();
            bool imageFile = false;
            foreach(var imExt in IMAGE_EXTENSIONS) {
                if (extension.StartsWith(imExt)) {
                    extension = imExt;
                    imageFile = true;
                    break;
                }
            }
            // Only image URLs lose their extension characters; for other URLs the whole URL
            // becomes the base name.
            string baseName = url;
            if (!imageFile) {
                extension = ".png";                
            }
            else if (!string.IsNullOrEmpty(extension)) {
                baseName = baseName.Substring(0, baseName.Length - extension.Length);
            }
            
            baseName = baseName.Replace("://", "_")
                 .Replace(".", "_")
                 .Replace("/", "_")
                 .Replace(":", "_")
                 .Replace("&", "__")
                 .Replace("?", "__");

            return (baseName + extension);
        }

        /// <summary>
        /// No-op when the directory is missing. Without recursive, Directory.Delete throws on a
        /// non-empty directory.
        /// </summary>
        public static void DeleteDir(string dirName, bool recursive = false) {
            if (DirExists(dirName))
                Directory.Delete(dirName, recursive);
        }

        public static void DeleteFile(string fileName) {
            if (FileExists(fileName))
                File.Delete(fileName);
        }

        public static bool DirExists(string dirName) {
            return Directory.Exists(dirName);
        }

        public static bool FileExists(string dirName) {
            return File.Exists(dirName);
        }

        /// <summary>
        /// Creates folder under parent; the combined path uses '/'.
        /// </summary>
        public static void CreateDir(string parent, string folder) {
            string path = CombinePaths(parent, folder);
            if (!DirExists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Creates each missing level of path in turn, from the root down. The whole call is
        /// skipped when path already exists.
        /// </summary>
        public static void CreateDirs(string path) {
            if (!DirExists(path)) {
                // Splitting on both separators and dropping empty entries also collapses doubled
                // or trailing separators.
                string[] folders = path.Split(new char[] {
                    Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar
                }, StringSplitOptions.RemoveEmptyEntries);
                // A rooted path starts from its root, so "/usr/x" builds "/usr" and then "/usr/x";
                // a relative path starts from "".
                string parent = Path.IsPathRooted(path) ? Path.GetPathRoot(path) : string.Empty;
                Array.ForEach(folders, (string s) => {
                    // A segment that equals the current parent is skipped rather than nested
                    // inside itself.
                    if (!parent.EqualsIgnoreCase(s)) {
                        Utils.CreateDir(parent, s);
                        // The lambda reassigns the captured parent, so each folder is created
                        // inside the one made just before it.
                        parent = Utils.CombinePaths(parent, s);
                    }
                });
            }
        }

        /// <summary>
        /// Lazy iterator over the immediate subdirectories of path, with paths returned using '/'.
        /// Directory errors surface on first enumeration, not at the call.
        /// </summary>
        public static IEnumerable<string> GetDirs(string path, string pattern = null) {
            // The optional regex is case-insensitive and is matched against the full path, not
            // just the folder name.
            Regex searchPattern = !string.IsNullOrEmpty(pattern) ? new Regex(pattern, RegexOptions.IgnoreCase) : null;
            IEnumerable<string> dirs = searchPattern == null ? Directory.GetDirectories(path) : Directory.GetDirectories(path).Where(f => searchPattern.IsMatch(f));

            foreach (string subDir in dirs) {
                // Folders whose names end in ".meta" are always left out.
                if (!subDir.EndsWith(".meta", StringComparison.InvariantCultureIgnoreCase))
                    yield return Utils.ToUnixPath(subDir);
            }
        }
    
        /// <summary>
        /// Lists the files directly in path, using '/'. It is lazy like GetDirs, and its optional
        /// case-insensitive regex is also matched against the full path.
        /// </summary>
        public static IEnumerable<string> GetFiles(string path, bool expludeMetas = true, string pattern = null) {
            Regex searchPattern = !string.IsNullOrEmpty(pattern) ? new Regex(pattern, RegexOptions.IgnoreCase) : null;
            // When expludeMetas is false, ".meta" files are returned along with the rest.
            IEnumerable<string> files = searchPattern == null ? Directory.GetFiles(path) : Directory.GetFiles(path).Where(f => searchPattern.IsMatch(f));

            foreach (string file in files) {
                if (!expludeMetas || !file.EndsWith(".meta", StringComparison.InvariantCultureIgnoreCase))
                    yield return Utils.ToUnixPath(file);
            }
        }

        /// <summary>
        /// Breadth-first walk that eagerly collects path and all subdirectories below it. The
        /// filter decides only which paths are returned; every folder is still visited.
        /// </summary>
        public static IEnumerable<string> GetDirsRecursive(string path, string pattern = null) {
            // Unlike GetDirs, this regex is case-sensitive.
            System.Text.RegularExpressions.Regex filter = !string.IsNullOrEmpty(pattern) ? new System.Text.RegularExpressions.Regex(pattern) : null;
            List<string> allPaths = new List<string>();
            Queue<string> remainFolders = new Queue<string>();
            remainFolders.Enqueue(path);            
            // The starting path is included as passed, without conversion to '/' separators; the
            // paths found below it come from GetDirs and use '/'.
            if (filter == null || filter.IsMatch(path)) {
                allPaths.Add(path);
            }

            while (remainFolders.Count > 0) {
                path = remainFolders.Dequeue();

                try {
                    // Enumeration happens inside the try, so a folder that cannot be listed is
                    // logged and its subtree is skipped while the walk continues.
                    foreach (string subDir in GetDirs(path))
                    {
                        remainFolders.Enqueue(subDir);
                        if (filter == null || filter.IsMatch(subDir)) {
                            allPaths.Add(subDir);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message);
                }

            }

            return allPaths;
        }

        /// <summary>
        /// Lazy breadth-first walk that yields the files in path and every subdirectory below it.
        /// pattern and expludeMetas filter files only, never which folders are entered.
        /// </summary>
        public static IEnumerable<string> GetFilesRecursive(string path, bool expludeMetas = true, string pattern = null) {

            // Subfolders are queued before the current folder's files are yielded, so the files
            // come out level by level.
            Queue<string> remainFolders = new Queue<string>();
            remainFolders.Enqueue(path);

            while (remainFolders.Count > 0)
            {
                path = remainFolders.Dequeue();

                try
                {
                    // The foreach forces GetDirs inside the try, so listing errors are logged here
                    // rather than escaping from the iterator.
                    var subDirs = GetDirs(path);
                    foreach(string subDir in subDirs)
                    {
                        remainFolders.Enqueue(subDir);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message);
                }

                string[] files = null;
                try
                {
                    // C# does not allow yield return inside a try that has a catch, so the files
                    // are first copied to an array inside the try and yielded afterward.
                    files = (GetFiles(path, expludeMetas, pattern)).ToArray();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message);
                }

                // files stays null when listing failed, and that folder then contributes nothing.
                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        yield return files[i];
                    }
                }
            }

        }

        /// <summary>
        /// Copies the string's raw UTF-16 code units as bytes, two per char in machine byte order
        /// with no BOM: "hi" gives 4 bytes. GetString reverses it.
        /// </summary>
        public static byte[] GetBytes(string str) {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Expects an even byte count; an odd count asks BlockCopy to write one byte more than the
        /// char buffer holds, which throws.
        /// </summary>
        public static string GetString(byte[] bytes) {
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        /// <summary>
        /// Unix epoch in UTC; the timestamp helpers below count from it.
        /// </summary>
        private static readonly System.DateTime UnixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /** Get the current timestamp in miliseconds as unix timestamp. */
        public static long GetCurrentUnixTimestampMillis() {
            // UtcNow keeps the result independent of the device time zone.
            var ts = System.DateTime.UtcNow - UnixEpoch;
            // The cast truncates toward zero, dropping fractions of a millisecond.
            return (long)(ts.TotalMilliseconds);
        }

        /// <summary>
        /// Inverse of the millisecond timestamp: 1500 gives the epoch plus 1.5 seconds, with Kind
        /// kept as Utc.
        /// </summary>
        public static System.DateTime DateTimeFromUnixTimestampMillis(long millis) {
            return UnixEpoch.AddMilliseconds(millis);
        }

        /** Get the current timestamp in seconds as unix timestamp. */
        public static long GetCurrentUnixTimestampSeconds() {
            var ts = System.DateTime.UtcNow - UnixEpoch;
            return (long)(ts.TotalSeconds);
        }

        /// <summary>
        /// Extension on long that turns whole Unix seconds back into a UTC DateTime.
        /// </summary>
        public static System.DateTime DateTimeFromUnixTimestampSeconds(this long seconds) {
            return UnixEpoch.AddSeconds(seconds);
        }

        /// <summary>
        /// Decodes PNG or JPG bytes into a new texture. markNonReadable drops the CPU-side copy
        /// after upload.
        /// </summary>
        public static Texture2D LoadTexture(byte[] data, bool markNonReadable = false) {
            // The 1x1 size is only a starting value; LoadImage resizes the texture to the decoded
            // image.
            Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            // The bool result of LoadImage is not checked, so a texture object is returned even
            // when decoding fails.
            texture.LoadImage(data, markNonReadable);
            return texture;
        }

        /// <summary>
        /// Accepts either encoded bytes or an existing Texture2D. Null or any other type yields
        /// null.
        /// </summary>
        public static Texture2D LoadOrCastTexture(object data, string texName = null, bool markNonReadable = false) {
            if (data == null) return null;

            Texture2D tex = null;
            if (data is byte[])
                tex = LoadTexture((byte[])data, markNonReadable);
            else if (data is Texture2D)
                tex = (Texture2D)data;
            // The rename applies to the same object when a Texture2D is passed in, so other
            // holders of that texture see the new name.
            if (tex != null && !string.IsNullOrEmpty(texName))
                tex.name = texName;
            return tex;
        }

        /// <summary>
        /// Returns null when the file is missing; read errors from File.ReadAllBytes are not
        /// caught.
        /// </summary>
        public static byte[] ReadFromFile(string filename) {
            return File.Exists(filename) ? File.ReadAllBytes(filename) : null;
        }

        /// <summary>
        /// Reads a JSON object from a file, optionally Base64-wrapped. Returns null when the file
        /// is missing, the text is empty, the root is not a Hashtable, or an error is logged.
        /// </summary>
        public static Hashtable ReadHashFromFile(string filename, bool base64 = false) {
            try {
                string json = ReadTextFromFile(filename, base64);
                return !string.IsNullOrEmpty(json) ? json.FromJSONString() as Hashtable : null;
            }
            catch(Exception e) {
                PSLog.E(CommonLogCategories.IO, true)(PSLog.Format("Failed to read hash from file: {0}", e.ToString()));
            }
            return null;
        }

        /// <summary>
        /// Returns the whole file as text, decoded from Base64 when base64 is set. A missing file
        /// is logged at normal level and other errors at error level; both return null.
        /// </summary>
        public static string ReadTextFromFile(string filename, bool base64 = false) {
            try {
                if (File.Exists(filename)) {
                    // The no-BOM UTF-8 encoding is the default when the file has no byte order
                    // mark; StreamReader still honors a BOM when one is present.
                    using (StreamReader rt = new StreamReader(filename, new System.Text.UTF8Encoding(false))) {
                        return !base64 ? rt.ReadToEnd() : rt.ReadToEnd().FromBase64();
                    }
                }
                else {
                    PSLog.L(CommonLogCategories.IO, true)(PSLog.Format("Failed to read text from file that does not exist: {0}", filename));
                }
            }
            catch(Exception e) {
                PSLog.E(CommonLogCategories.IO, true)(PSLog.Format("Failed to read text from file: {0}", e.ToString()));
            }
            return null;
        }

        /// <summary>
        /// Returns the file's lines with line terminators removed. An empty file gives an empty
        /// list; null means the file was missing or reading failed.
        /// </summary>
        public static List<string> ReadLinesFromFile(string filename) {
            try {
                if (File.Exists(filename)) {
                    List<string> lines = new List<string>();
                    using(StreamReader rt = new StreamReader(filename, new System.Text.UTF8Encoding(false))) {
                        string line = string.Empty;
                        while ((line = rt.ReadLine()) != null) {
                            lines.Add(line);
                        }
                        return lines;
                    }
                }
                else {
                    PSLog.L(CommonLogCategories.IO, true)(PSLog.Format("Failed to read lines from file that does not exist: {0}", filename));
                }
            }
            catch(Exception e) {
                PSLog.E(CommonLogCategories.IO, true)(PSLog.Format("Failed to read lines from file: {0}", e.ToString()));
            }
            return null;
        }

        /// <summary>
        /// Creates the parent directory before writing, overwriting any existing file. A bare file
        /// name has an empty directory name, which CreateDirectory rejects. Errors propagate to the
        /// caller.
        /// </summary>
        public static void WriteToFile(string filename, byte[] bytes) {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllBytes(filename, bytes);
        }

        /// <summary>
        /// Copies the rest of input into output in 32 KB chunks until Read returns 0. Neither
        /// stream is flushed, rewound or closed.
        /// </summary>
        public static void CopyTo(Stream input, Stream output) {
            byte[] buffer = new byte[32*1024]; // Fairly arbitrary size
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        public static void CopyTo(StreamReader input, StreamWriter output) {
            // Copies the underlying bytes, bypassing the reader's and writer's text encodings. Any
            // data the reader has already buffered would be skipped.
            CopyTo(input.BaseStream, output.BaseStream);
        }

        /// <summary>
        /// Copies a file byte for byte, creating or overwriting outputPath. Returns false when the
        /// input is missing or when a copy error is logged.
        /// </summary>
        public static bool CopyTo(string inputPath, string outputPath) {
            try {
                if (FileExists(inputPath)) {
                    // Both streams are freshly opened and nothing is read through them as text, so
                    // their buffers are empty and the base-stream copy starts at byte 0.
                    using (var inFile = new StreamReader(inputPath)) {
                        using (var outFile = new StreamWriter(outputPath)) {
                             CopyTo(inFile, outFile);
                        }
                    }
                    return true;
                }
            }
            catch(Exception e) {
                PSLog.F(CommonLogCategories.Core, true, e)(PSLog.Format("Failed to copy stream from {0} to {1}", inputPath, outputPath));                
            }
            return false;
        }

        /// <summary>
        /// Serializes the table to JSON and writes it through the text overload, so failures come
        /// back as false.
        /// </summary>
        public static bool WriteToFile(string filename, Hashtable hash, bool base64 = false) {
            return WriteToFile(filename, hash.ToJSONString(), base64);
        }

        /// <summary>
        /// Overwrites the file as UTF-8 without BOM, Base64-encoding the text first when base64 is
        /// set. The target directory must already exist.
        /// </summary>
        public static bool WriteToFile(string filename, string text, bool base64 = false) {
            try {
                using (TextWriter writer = new StreamWriter(filename, false, new System.Text.UTF8Encoding(false))) {
                    writer.Write(!base64 ? text : text.ToBase64());
                    // Dispose still runs after this return and flushes the writer; if flushing
                    // throws, the catch below logs it and the method returns false.
                    return true;
                }
            }
            catch(Exception e) {
                PSLog.E(CommonLogCategories.IO, true)(PSLog.Format("Failed to write text to file: {0}", e.ToString()));
            }
            return false;
        }

        /// <summary>
        /// Rewrites a file with every key replaced by its value. An empty dictionary rewrites the
        /// file unchanged, and I/O errors propagate.
        /// </summary>
        public static void ReplaceInFile(string filePath, Dictionary<string, string> replaceDictionary) {
            string text;
            using (StreamReader sr = new StreamReader(filePath)) {
                text = sr.ReadToEnd();
                sr.Close();
            }
            // Replacements run in the dictionary's enumeration order, each on the previous result.
            // With "a"→"b" applied before "b"→"c", the text "ab" ends as "cc".
            text = replaceDictionary.Aggregate(text, (current, item) => current.Replace(item.Key, item.Value));
            using (StreamWriter sw = new StreamWriter(filePath)) {
                sw.Write(text); 
                sw.Close(); 
            }
        }
        
        /// <summary>
        /// Hands the URL to the platform through Application.OpenURL.
        /// </summary>
        public static void OpenInBrowser(string url) {
            Application.OpenURL(url);
            
        }

        #region WEBVIEW
        /// <summary>
        /// Opens a webview popup under the named root in the current scene; Map receives the
        /// current scene and runs the callback that opens the popup.
        /// </summary>
        public static void OpenInWebView(string url, string root, bool transparent = false, bool showCloseButton = true, bool showDim = true) {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map((Scene scene) => {
                scene.OpenPopup<PopupWebview>(root, (p) => {
                    // Init takes showDim before showCloseButton, the reverse of this method's
                    // parameter order. The close callback does nothing.
                    p.Init(url, null, transparent, showDim, showCloseButton, (popup) => {});
                });
            });
        }
        
        /// <summary>
        /// Same as the overload above, without a root argument to OpenPopup.
        /// </summary>
        public static void OpenInWebView(string url, bool transparent = false, bool showCloseButton = true, bool showDim = true) {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map((Scene scene) => {
                scene.OpenPopup<PopupWebview>((p) => {
                    p.Init(url, null, transparent, showDim, showCloseButton, (popup) => {});
                });
            });
        }

        /// <summary>
        /// Opens the minigame webview popup in the current scene and returns without doing anything
        /// when there is no scene.
        /// </summary>
        public static void OpenMiniGameView(TaldaRio.Scripts.Popups.PopupMiniGameWebview.MinigameType type, string minigameUid, UnityEngine.Transform box = null, Popup.OnPopupDelegate onClose = null, Popup.OnPopupDelegate onOpen = null) {
            var scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
            if (scene == null)
                return;
            
            scene.OpenPopup<TaldaRio.Scripts.Popups.PopupMiniGameWebview>((p) => {
                p.Init(type, minigameUid, box, onClose);
                // onOpen runs after Init, so it sees a popup that is already set up; onClose is
                // passed on to Init.
                if (onOpen != null)
                    onOpen(p);
            });
        }

        /// <summary>
        /// Popup tag shared by OpenHtmlCampaign and RetrieveHtmlCampaignWebview; both must use the
        /// same value for the lookup to find the popup.
        /// </summary>
        const string campaignPopupAlias = "MainCampaignWebview";
        public static void OpenHtmlCampaign(Campaign campaign) {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map((Scene scene) => {
                scene.OpenPopup<PopupCampaignWebview>((p) => {
                    // Tagging the popup is what lets RetrieveHtmlCampaignWebview find it again.
                    p.Init(campaign);
                }, popupTag: campaignPopupAlias);
            });
        }

        /// <summary>
        /// Returns the open campaign webview, or null when there is no current scene or no popup
        /// with the campaign tag is open.
        /// </summary>
        public static PopupCampaignWebview RetrieveHtmlCampaignWebview() {
            Scene scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;

            if (scene == null) {
                return null;
            }
            
            if (scene.IsPopupOpen<PopupCampaignWebview>(campaignPopupAlias))
                return scene.FindPopup<PopupCampaignWebview>(campaignPopupAlias);
            return null;
        }

        #endregion

        #region MAIL

        /// <summary>
        /// Opens the store page for the app id stored under the "game.Android.AppId" locale key.
        /// </summary>
        public static void OpenAppPage() {
            OpenAppStore(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("game.Android.AppId"));
        }

        public static void OpenAppStore(string id) {
            Application.OpenURL(string.Format("market://details?id={0}&hl={1}", id, Singleton<Locales, SingletonNoFeatures>.GetInstance().LocaleCode));
        }
        
        public static void OpenMail(string sendTo, string subject, string body) {
            var url = string.Format("mailto:{0}", sendTo);
            // Subject and body are added to the mailto link through BuildURL before the link is
            // opened.
            url = url.BuildURL(new Dictionary<string, object>
                               { {"subject", subject}
                                , {"body", body}
                               }, false);
            Application.OpenURL(url);
        }

        /// <summary>
        /// Locale key for the support address; SUPPORT_ISSUE_PURCHASE_VALIDATION_FAILED is the
        /// issue label used by the receipt mail below.
        /// </summary>
        public const string SUPPORT_MAIL_PROP = "game.support.mail";
        public const string SUPPORT_ISSUE_PURCHASE_VALIDATION_FAILED = "PurchaseValidationFailed";

        public static void SendSupportMail(string issue, string subject, string body) {
            string mailTo = string.Empty;
            // A fixed fallback address is used when the locale table has no "Support.Mail" entry.
            if (!Singleton<Locales, SingletonNoFeatures>.Instance.TryGet("Support.Mail", out mailTo))
                mailTo = "support@studio.example";
            // The subject template receives platform, game name, game id, version label,
            // environment, issue and subject in that order. The body template receives player
            // name, player id and the caller's text.
            OpenMail(mailTo, Singleton<Locales, SingletonNoFeatures>.Instance.Get("Support.Mail.Subject"
                                               , ProjectSettings.GetPlatformSettings().Platform.ToString()
                                               , ProjectSettings.GetGameName(), ProjectSettings.GetGameId()
                                               , PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersionLabel
                                               , PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Env
                                               , issue, subject)
                     , Singleton<Locales, SingletonNoFeatures>.Instance.Get("Support.Mail.Body"
                                          , PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GetPlayerName()
                                          , PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GetPlayerTalsavikId()
                                          , /* custom text */body));
        }

        /// <summary>
        /// Wraps a single receipt in a list so both overloads share one mail builder.
        /// </summary>
        public static void SendPurchaseValidationFailedSupportMail(PaymentReceipt receipt) {
            var receipts = new List<PaymentReceipt>();
            receipts.Add(receipt);
            SendPurchaseValidationFailedSupportMail(receipts);
        }

        public static void SendPurchaseValidationFailedSupportMail(List<PaymentReceipt> receipts) {
            // Null or empty lists send no mail.
            if (receipts == null || receipts.Count == 0)
                return; // Nothing to report

            StringBuilder descBuilder = new StringBuilder();
            foreach (var receipt in receipts) {
                // Adds one localized line per receipt, built from its id, last error and raw
                // receipt text.
                descBuilder.AppendLine(Singleton<Locales, SingletonNoFeatures>.Instance.Get("Support.Mail.ValidationFailed.Body", receipt.Id, receipt.LastError, receipt.Receipt));
            }
            // Device info is appended once after all the receipts.
            descBuilder.AppendLine(GameController.GetDeviceInfo());
            SendSupportMail(Utils.SUPPORT_ISSUE_PURCHASE_VALIDATION_FAILED
                            , Singleton<Locales, SingletonNoFeatures>.Instance.Get("Support.Mail.ValidationFailed.Subject")
                            , descBuilder.ToString());
        }
        #endregion
        /// <summary>
        /// Returns the attributes of attribType on t, inherited ones included, through the
        /// cross-platform reflection helper.
        /// </summary>
        public static object[] GetAttributes(Type t, Type attribType) {
            return Helpers.CrossPlatform.ReflectionHelpers.GetCustomAttributesX(t, attribType, true);
        }

        public static object[] GetAttributes(MemberInfo m, Type attribType) {
            return Helpers.CrossPlatform.ReflectionHelpers.GetCustomAttributesX(m, attribType, true);
        }

        /// <summary>
        /// Returns the first matching attribute, or null when the helper returns null or an empty
        /// array.
        /// </summary>
        public static object GetAttribute(Type t, Type attribType) {
            object[] arr = Helpers.CrossPlatform.ReflectionHelpers.GetCustomAttributesX(t, attribType, true);
            return arr != null && arr.Length > 0 ? arr[0] : null;
        }

        public static object GetAttribute(MemberInfo m, Type attribType) {
            object[] arr = Helpers.CrossPlatform.ReflectionHelpers.GetCustomAttributesX(m, attribType, true);
            return arr != null && arr.Length > 0 ? arr[0] : null;
        }

        /// <summary>
        /// The typed overloads cast the helper's object[] result to TAttrib[], or the single result
        /// to TAttrib.
        /// </summary>
        public static TAttrib[] GetAttributes<TAttrib>(MemberInfo m) where TAttrib : System.Attribute {
            return (TAttrib[])GetAttributes(m, typeof(TAttrib));
        }

        public static TAttrib[] GetAttributes<TAttrib>(Type t) where TAttrib : System.Attribute {
            return (TAttrib[])GetAttributes(t, typeof(TAttrib));
        }

        public static TAttrib GetAttribute<TAttrib>(MemberInfo m) where TAttrib : System.Attribute {
            return (TAttrib)GetAttribute(m, typeof(TAttrib));
        }

        public static TAttrib GetAttribute<TAttrib>(Type t) where TAttrib : System.Attribute {
            return (TAttrib)GetAttribute(t, typeof(TAttrib));
        }

        /// <summary>
        /// TMemberInfo must itself be a System.Type subclass; attributes are read from
        /// typeof(TMemberInfo).
        /// </summary>
        public static TAttrib GetAttribute<TMemberInfo, TAttrib>() where TMemberInfo : System.Type where TAttrib : System.Attribute {
            return (TAttrib)GetAttribute(typeof(TMemberInfo), typeof(TAttrib));
        }

        /// <summary>
        /// Per-type cache of FindClassesOfType results. Entries are never removed, so assemblies
        /// loaded after the first lookup for a type are not seen for it.
        /// </summary>
        static Dictionary<Type, Type[]> resolvedTypeListCache = new Dictionary<Type, Type[]>();
        /// <summary>
        /// Returns every concrete class in the loaded assemblies that is assignable to T, including
        /// T itself if it is concrete. The assemblies are scanned once per T.
        /// </summary>
        public static Type[] FindClassesOfType<T>() {
            var targetType = typeof(T);
            Type[] types;
            if (!resolvedTypeListCache.TryGetValue(targetType, out types)) {
                var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                // An assembly that throws ReflectionTypeLoadException is logged and contributes no
                // types at all.
                var allTypes = allAssemblies.SelectMany( x => {
                        try {
                            return x.GetTypes();
                        } catch (ReflectionTypeLoadException ex) {
                            PSLog.E(CommonLogCategories.Core, true)(PSLog.Format("Can not find types in broken assembly '{0}' with error: {1}", x.ToString(), ex));
                        }
                        return new Type[0];
                    });
                resolvedTypeListCache[targetType] = (from x in allTypes
                                                     where x.IsClass && !x.IsAbstract && targetType.IsAssignableFrom(x)
                                                     select x).ToArray();
            }
            return resolvedTypeListCache[targetType];
        }


        /// <summary>
        /// For C : B : A, GenerateTypeList&lt;A&gt;(typeof(C), true) gives [C, B, A]; without
        /// inclusive it gives [C, B].
        /// </summary>
        public static List<Type> GenerateTypeList<TBase>(this Type leafType, bool inclusive = false) {
            List<Type> cs = new List<Type>();
            Type cur = leafType;
            Type ct = typeof(TBase);
            
            // Walks from leafType up its BaseType chain while each type is still assignable to
            // TBase, stopping before TBase itself, so the list runs leaf first.
            for (;cur != ct && Helpers.CrossPlatform.ReflectionHelpers.IsAssignableFromX(ct, cur); cur = cur.BaseType) {
                cs.Add(cur);
            }
            
            // TBase is added only when at least one type was found or leafType is TBase. An
            // unrelated leafType yields an empty list.
            if (cs.Count > 0 || leafType == ct) {
                if (inclusive)
                    cs.Add(ct);
            }
            return cs;
        }

        public static List<Type> GenerateTypeList<TLeaf, TBase>() {
            return GenerateTypeList<TBase>(typeof(TLeaf));
        }


    }
}
