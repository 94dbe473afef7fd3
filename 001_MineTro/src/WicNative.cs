/*
 * Declares Windows Imaging Component entry points in WindowsCodecs.dll as flat functions that take
 * COM pointers as IntPtr, together with the enum values and rectangle layout passed to them. A
 * factory pointer from WICCreateImagingFactory_Proxy is the first argument to the calls that
 * create a decoder from a COM IStream, a format converter and a flip-rotator. The converter and
 * the rotator are then set up through their Initialize functions with a source bitmap pointer.
 * Each call returns an HRESULT as an int, which callers must check.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

internal enum ImagingError
{
    Student = 40365,
    Educational = 40366,
    Professional = 40367,
}

internal enum DecodeOptions
{
    None = 0,
}

internal enum DitherType
{
    None = 0,
}

internal enum PaletteType
{
    Default = 0,
}

internal enum FlipRotateOptions
{
    Option16 = 16,
}

internal struct Bounds
{
    internal int Left;
    internal int Top;
    internal int Right;
    internal int Bottom;
}

internal static class WicFactoryNative
{
    internal const int SdkVersion = 566;

    /// <summary>
    /// The factory comes back as a raw COM pointer that the caller owns and must release.
    /// </summary>
    [DllImport("WindowsCodecs.dll", EntryPoint = "WICCreateImagingFactory_Proxy")]
    public static extern int WICCreateImagingFactory_Proxy(uint sdkVersion, out IntPtr factory);
}

internal static class WicDecoderNative
{
    [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateDecoderFromStream_Proxy")]
    internal static extern int WICImagingFactory_CreateDecoderFromStream_Proxy(IntPtr factory, IStream stream, ref Guid vendor, DecodeOptions options, out IntPtr decoder);

    [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateFormatConverter_Proxy")]
    internal static extern int IWICImagingFactory_CreateFormatConverter_Proxy(IntPtr factory, out IntPtr converter);

    [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateBitmapFlipRotator_Proxy")]
    internal static extern int IWICImagingFactory_CreateBitmapFlipRotator_Proxy(IntPtr factory, out IntPtr flipRotator);
}

internal static class WicConverterNative
{
    [DllImport("WindowsCodecs.dll", EntryPoint = "IWICFormatConverter_Initialize_Proxy")]
    internal static extern int IWICFormatConverter_Initialize_Proxy(IntPtr converter, IntPtr source, ref Guid destinationFormat, DitherType dither, IntPtr palette, double alphaThreshold, PaletteType paletteTranslate);
}

internal static class WicRotatorNative
{
    [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapFlipRotator_Initialize_Proxy")]
    internal static extern int IWICBitmapFlipRotator_Initialize_Proxy(IntPtr flipRotator, IntPtr source, FlipRotateOptions options);
}
