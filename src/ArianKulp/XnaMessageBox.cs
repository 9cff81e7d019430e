using System;
using System.Windows;
using Microsoft.Xna.Framework.GamerServices;

namespace ArianKulp
{
    /// <summary>
    /// A Yes/No message box with a caption, through XNA's Guide.
    /// </summary>
    public static class XnaMessageBox
    {
        /// <summary>
        /// Shows the box and waits for the answer; anything but the Yes button gives No.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption)
        {
            IAsyncResult result = Guide.BeginShowMessageBox(caption, text, new[] { "Yes", "No" }, 0, MessageBoxIcon.None, null, null);
            return Guide.EndShowMessageBox(result) == 0 ? MessageBoxResult.Yes : MessageBoxResult.No;
        }
    }
}
