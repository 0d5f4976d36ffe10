using System;
using DCAppleLib;
using TDCOLib;
using System.Runtime.InteropServices;

namespace DCAppleLib
{
    /// <summary>
    /// Represents a specific version of a component.
    /// </summary>
    [Guid("66EFE87C-B962-439E-BB3D-093AD0EFCE9F")]
    [ComImport]
    public interface IDCAppInfo
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DispId(1)] string Name { get; }
        /// <summary>
        /// Gets the key value.
        /// </summary>
        /// <param name="bstrKey">The BSTR key.</param>
        /// <param name="EStorageMode">The e storage mode.</param>
        /// <param name="bEncoded">if set to <c>true</c> [b encoded].</param>
        /// <param name="pbstrRes">The BSTR res.</param>
        /// <returns></returns>
        [DispId(6)] bool GetKeyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrKey,
                    [In]EStorageMode EStorageMode,
                    [In]bool bEncoded,
                    [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrRes);
    }
}
