using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Windows.Forms;

namespace FolderSelect {
    /// <summary>
    /// Represents a wrapper class for a Win32 window handle.
    /// </summary>
    public class WindowWrapper : IWin32Window {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowWrapper"/> class.
        /// </summary>
        /// <param name="handle">The handle to wrap.</param>
        public WindowWrapper(IntPtr handle) {
            // The handle is stored exactly as given and is never checked, so IntPtr.Zero is
            // accepted; the private setter fixes it for the object's lifetime.
            Handle = handle;
        }

        /// <summary>
        /// Gets or sets the handle of the window.
        /// </summary>
        public IntPtr Handle {
            get;
            private set;
        }
    }
}
