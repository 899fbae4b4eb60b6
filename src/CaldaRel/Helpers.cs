/*
 * Static helpers used across the program, covering several unrelated tasks: reading a property
 * name from a lambda, loading an image without keeping its file open, comparing two bitmaps pixel
 * by pixel, converting images and serializable objects to and from Base64, hashing bytes with MD5,
 * building folder paths and copying folder trees, checking command-line switches, and starting
 * shell actions such as a mailto link. The methods share no state. The only chains are
 * GetPropertyName through the three lambda checks, Diff through MatchPixel and GetDiffColor, and
 * OpenEmailClient through ExecuteFile.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace CaldaRel
{
    public static class Helpers
    {
        /// <summary>
        /// Returns the name of the property read by a lambda, for example "Name" for () =&gt;
        /// this.Name. A method call, a field access or a null lambda throws an ArgumentException
        /// built by ThrowNotValidLambda. The sender is only checked for null.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> Property, object sender)
        {
            if (sender == null)
                throw new ArgumentNullException("sender");

            // An Expression<Func<T>> is a LambdaExpression, so this step only rejects a null
            // Property.
            LambdaExpression lambda = ThrowOnNull<LambdaExpression>(Property, Property);
            // The body cast gives null for anything that is not a member access, for example a
            // method call.
            MemberExpression member = ThrowOnNull(Property, lambda.Body as MemberExpression);
            CheckIsProperty(Property, member);
            return member.Member.Name;
        }

        public static void CheckIsProperty(Expression property, MemberExpression call)
        {
            if (call.Member.MemberType != MemberTypes.Property)
                ThrowNotValidLambda(property);
        }

        /// <summary>
        /// Returns its argument unchanged when it is not null, so it can wrap an expression inline.
        /// </summary>
        public static T ThrowOnNull<T>(Expression property, T lamda) where T : class
        {
            if (lamda == null)
                ThrowNotValidLambda(property);
            return lamda;
        }

        public static void ThrowNotValidLambda(Expression property)
        {
            throw new ArgumentException("Require a property-access, but is :" + property);
        }

        /// <summary>
        /// Copies the whole file into memory and closes the file stream before decoding. The file
        /// stays free to overwrite or delete while the image is in use. The memory stream is left
        /// open because Image.FromStream needs it for the image's lifetime.
        /// </summary>
        public static Image GetNonLockingImage(string imgName)
        {
            MemoryStream memoryStream;
            using (FileStream fileStream = new FileStream(imgName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, false))
            {
                memoryStream = new MemoryStream((int)fileStream.Length);
                fileStream.CopyTo(memoryStream, 4096);
            }
            memoryStream.Position = 0;
            return Image.FromStream(memoryStream);
        }

        /// <summary>
        /// Builds a difference image the size of A and sums the channel differences into
        /// DiffAmount. B must be at least as large as A, or GetPixel throws. Equal pixels are never
        /// written, so they keep the new bitmap's initial transparent value.
        /// </summary>
        public static Image Diff(Bitmap A, Bitmap B, out long DiffAmount)
        {
            DiffAmount = 0;
            Bitmap result = new Bitmap(A.Width, A.Height);

            for (int x = 0; x < A.Width; x++)
            {
                for (int y = 0; y < A.Height; y++)
                {
                    Color diffColor = new Color();
                    // Worked case: A(10,20,30) against B(40,5,30) gives a colour of (30,15,0) and
                    // adds 45 to DiffAmount.
                    int difference = MatchPixel(A, B, x, y, ref diffColor);
                    if (difference != 0)
                    {
                        DiffAmount += difference;
                        result.SetPixel(x, y, diffColor);
                    }
                }
            }
            return result;
        }

        private static Color GetDiffColor(Bitmap a, Bitmap b, int x, int y)
        {
            Color first = a.GetPixel(x, y);
            Color second = b.GetPixel(x, y);
            // FromArgb with three channels gives an opaque colour; the alpha of the inputs is
            // ignored.
            return Color.FromArgb(Math.Abs(second.R - first.R), Math.Abs(second.G - first.G), Math.Abs(second.B - first.B));
        }

        private static int MatchPixel(Bitmap a, Bitmap b, int x, int y, ref Color c)
        {
            // Colour equality includes alpha. A pixel that differs only in alpha passes this check
            // but then scores 0 below, so it is neither counted nor drawn.
            if (a.GetPixel(x, y) == b.GetPixel(x, y))
                return 0;

            c = GetDiffColor(a, b, x, y);
            return c.R + c.G + c.B;
        }

        /// <summary>
        /// Draws the image into a new Bitmap and saves that in the requested format. A null image,
        /// or any exception while saving, gives null instead of a string.
        /// </summary>
        public static string ImageToBase64String(Image img, ImageFormat imageformat)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                if (img != null)
                {
                    try
                    {
                        using (Bitmap bitmap = new Bitmap(img))
                        {
                            bitmap.Save(stream, imageformat);
                        }
                        return Convert.ToBase64String(stream.ToArray());
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        public static Image Base64StringToImage(string base64string)
        {
            byte[] bytes = Convert.FromBase64String(base64string);
            // An empty string decodes to zero bytes and gives null; text that is not valid Base64
            // throws from FromBase64String.
            if (bytes.Length == 0)
                return null;

            // The stream stays open for the image's lifetime, as Image.FromStream requires.
            MemoryStream stream = new MemoryStream(bytes);
            return Image.FromStream(stream);
        }

        /// <summary>
        /// Returns null when serialization throws, for example for a type not marked serializable.
        /// </summary>
        public static string BinarySerializeToBase64(object myObject)
        {
            MemoryStream stream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                formatter.Serialize(stream, myObject);
            }
            catch
            {
                return null;
            }
            stream.Flush();
            stream.Position = 0;
            return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Invalid Base64 throws before the try block; only failures during deserialization give
        /// null.
        /// </summary>
        public static object BinaryDeserializeFromBase64(string base64object)
        {
            object result = null;
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64object)))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                try
                {
                    result = formatter.Deserialize(stream);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return result;
        }

        public static string GetApplicationDataFolderPath(string manufacturer, string product)
        {
            // Gives ApplicationData\manufacturer\product and creates the folder, including missing
            // parents, on first use.
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), manufacturer), product);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        public static string GetMD5Hash(byte[] buf)
        {
            byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(buf);
            }

            // Each of the 16 hash bytes becomes two uppercase hex digits, giving a 32-character
            // string.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("X2"));
            return sb.ToString();
        }

        public static void clearTempCache(string newpath)
        {
        }

        public static string GetCacheFile(string projectName, string cacheFileName)
        {
            // The file lives in the current project's "Cache" folder, taken from
            // VdcProject.Instance.
            return VdcProject.Instance.GetProjectFolder("Cache", true) + "\\" + cacheFileName;
        }

        /// <summary>
        /// Recursively mirrors sourcePath into destPath and creates every folder, including empty
        /// ones. An existing target file is kept unless overwrite is true.
        /// </summary>
        public static void CopyDirectoryStructure(string sourcePath, string destPath, bool overwrite)
        {
            if (!Directory.Exists(destPath))
                Directory.CreateDirectory(destPath);

            foreach (string file in Directory.GetFiles(sourcePath))
            {
                string destFile = Path.Combine(destPath, Path.GetFileName(file));
                if (File.Exists(destFile))
                {
                    if (overwrite)
                    {
                        // File.Copy without an overwrite flag throws if the target exists, so the
                        // old file is deleted first.
                        File.Delete(destFile);
                        File.Copy(file, destFile);
                    }
                }
                else
                    File.Copy(file, destFile);
            }

            foreach (string folder in Directory.GetDirectories(sourcePath))
            {
                string destFolder = Path.Combine(destPath, Path.GetFileName(folder));
                CopyDirectoryStructure(folder, destFolder, overwrite);
            }
        }

        public static bool IsCommandLineSwitchEnabled(string cmdSwitch)
        {
            // Prefix match that ignores case, and the executable path is included in the
            // arguments. For example, "/debug" also matches "/DEBUGMODE".
            return Environment.GetCommandLineArgs().Any(x => x.StartsWith(cmdSwitch, StringComparison.InvariantCultureIgnoreCase));
        }

        public static void OpenEmailClient(string sTo, string sSubject, string sBody)
        {
            StringBuilder mailto = new StringBuilder();
            mailto.Append("mailto:" + sTo);
            // Only the subject and body are percent-escaped; sTo is inserted as given.
            mailto.Append("?subject=" + Uri.EscapeDataString(sSubject));
            mailto.Append("&body=" + Uri.EscapeDataString(sBody));
            ExecuteFile(mailto.ToString());
        }

        public static void ExecuteFile(string FileName)
        {
            Process process = new Process();
            process.StartInfo.FileName = FileName;
            // Shell execution lets the system resolve a mailto URI or a file association.
            // Disposing afterwards releases only the Process object, not the started program.
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.RedirectStandardOutput = false;
            process.Start();
            process.Dispose();
        }
    }
}
