/*
 * Declares an internal class Setting with no members.
 */
using System.Security.Cryptography;

namespace MultiCamCaptureEditor.Model
{
    class Setting
    {
    }
}
