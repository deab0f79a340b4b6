namespace SHDocVw {
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    ///Supports a diverse selection of browsing behaviors, exposing methods and properties 
    //to provide this support. Mostly implemented in the Shdocvw.dll file.
    ///</summary>
    [TypeIdentifier]
    [DefaultMember("Name")]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [ComImport()]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        #region IWebBrowser2 Implementation
        /// <summary>
        //Gets the name of the object.
        /// </summary>
        [DispId(0)]
        new string Name
        {
            //Gets a string that indicates the name of the object to which the dispatch object belongs.

            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(0)]
            get;
        }

        /// <summary>
        //Displays a specified Explorer bar with optional size and visibility parameters. 
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(503)]
        void ShowBrowserBar(
        [In, MarshalAs(UnmanagedType.Struct)] ref object pvaClsid,
        [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvarShow,
        [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvarSize);
        #endregion
    }

    /// <summary>
    //Provides access to the methods and properties of Microsoft Internet Explorer.
    ///</summary>
    [TypeIdentifier]
    [DefaultMember("Name")]
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [ComImport()]
    public interface IWebBrowserApp : IWebBrowser
    {
        #region IWebBrowserApp Implementation
        /// <summary>
        //Gets the name of the object.
        /// </summary>
        [DispId(0)]
        new string Name
        {
            //Gets a string that indicates the name of the object to which the dispatch object belongs.

            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(0)]
            get;
        }
        #endregion
    }

    /// <summary>
    //Browsing through the WebBrowser control and Internet Explorer; the base of IWebBrowserApp.
    ///</summary>
    [TypeIdentifier]
    [Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B")]
    [ComImport()]
    public interface IWebBrowser
    {
    }
}
