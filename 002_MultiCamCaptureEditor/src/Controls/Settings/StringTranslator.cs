/*
 * Looks up a display string in the application's resources by key, returning the key itself when
 * no string resource matches. GetString wraps TryGetString and drops its success flag.
 */
namespace MultiCamCaptureEditor.Controls.Settings
{
    using System;
    using System.Resources;
    using System.Windows;

    public class StringTranslator
    {
        public static string GetString(string s)
        {
            string str;
            TryGetString(s, out str);
            return str;
        }

        public static bool TryGetString(string s, out string str)
        {
            try
            {
                string resourceName = s;
                // Only trailing spaces are stripped, so "Save  " is looked up as "Save"; leading
                // spaces and tabs stay.
                while (resourceName.EndsWith(" "))
                {
                    resourceName = resourceName.Remove(resourceName.Length - 1);
                }
                Application current = Application.Current;
                if (current == null)
                {
                    // Without a current WPF application there are no resources to search.
                    str = s;
                    return false;
                }
                object peresentation = null;
                try
                {
                    if (current.Resources.Contains(resourceName))
                    {
                         peresentation = current.Resources[resourceName];
                    }
                }
                catch (Exception)
                {
                }

                if (peresentation is string)
                {
                    str = peresentation as string;
                    return true;
                }
                // A resource found under the key that is not a string skips the second lookup and
                // ends in the failure result.
                if (peresentation == null)
                {
                    // Real control characters become backslash sequences, so a key with a newline
                    // is retried as one containing backslash-n, and a match is converted back into
                    // real characters below.
                    resourceName = resourceName.Replace("\n", @"\n").Replace("\t", @"\t").Replace("\r", @"\r");

                    try
                    {
                        if (current.Resources.Contains(resourceName))
                        {
                            peresentation = current.Resources[resourceName];
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (peresentation is string)
                    {
                        str =
                            (peresentation as string).Replace(@"\n", "\n").Replace(@"\t", "\t").Replace(@"\r", "\r");
                        return true;
                    }
                }
                str = s;
                return false;
            }
            catch (Exception)
            {
                // A null key makes EndsWith throw, so this path returns false with str null.
                str = s;
                return false;
            }
        }
    }
}
