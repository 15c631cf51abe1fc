/*
 * Mirrors the OpenGL constants this program passes to GL calls, with values equal to GL's numeric
 * tokens and only the members used. Several enums hold the same token under different types, such
 * as Float 0x1406 in DataType, PixelType and PointerType, so a cast between them keeps its
 * meaning.
 */
using System;
using System.Runtime.InteropServices;

namespace OpenGL
{
    [ComVisible(false)]
    public enum Boole
    {
        False = 0,
        True = 1
    }

    [ComVisible(false)]
    public enum DataType
    {
        Byte = 0x1400,
        UnsignedByte = 0x1401,
        Bitmap = 0x1A00,
        Short = 0x1402,
        UnsignedShort = 0x1403,
        Int = 0x1404,
        UnsignedInt = 0x1405,
        Float = 0x1406,
        UnsignedInt_8_8_8_8 = 0x8035
    }

    [ComVisible(false)]
    public enum BeginMode
    {
        Triangles = 0x0004
    }

    [ComVisible(false)]
    public enum BlendCap
    {
        One = 0x0001
    }

    /// <summary>
    /// Buffer bits for Clear and BlitFramebuffer; they combine.
    /// </summary>
    [Flags]
    [ComVisible(false)]
    public enum ClearBufferMask
    {
        DepthBufferBit = 0x00000100,
        ColorBufferBit = 0x00004000
    }

    [ComVisible(false)]
    public enum CompareFunction
    {
        LEqual = 0x0203
    }

    [ComVisible(false)]
    public enum DrawBufferMode
    {
        /// <summary>
        /// FrameBuffer.Link uses None to switch off color output when no color texture is attached.
        /// </summary>
        None = 0x0000,
        Front = 0x0404,
        Back = 0x0405
    }

    [ComVisible(false)]
    public enum EnableCap
    {
        CullFace = 0x0B44,
        DepthTest = 0x0B71,
        Blend = 0x0BE2,
        ScissorTest = 0x0C11,
        TextureCubeMapSeamless = 0x884F
    }

    [ComVisible(false)]
    public enum FramebufferAttachment
    {
        /// <summary>
        /// Attachment i is ColorAttachment0 + i, as FrameBuffer computes it.
        /// </summary>
        ColorAttachment0 = 0x8CE0,
        DepthAttachment = 0x8D00
    }

    [ComVisible(false)]
    public enum FramebufferErrorCode
    {
        FramebufferComplete = 0x8CD5
    }

    [ComVisible(false)]
    public enum FramebufferTarget
    {
        ReadFramebuffer = 0x8CA8,
        DrawFramebuffer = 0x8CA9,
        /// <summary>
        /// Binding to Framebuffer sets the read and draw bindings together.
        /// </summary>
        Framebuffer = 0x8D40
    }

    /// <summary>
    /// Callers cast a TextureTarget to it, so the values match.
    /// </summary>
    [ComVisible(false)]
    public enum GenerateMipmapTarget
    {
        Texture2D = 0x0DE1,
        TextureCubeMap = 0x8513
    }

    [ComVisible(false)]
    public enum GetIntegerMode
    {
        Viewport = 0x0BA2,
        /// <summary>
        /// The Ext members are tokens from the anisotropic filtering extension.
        /// </summary>
        MaxTextureMaxAnisotropyExt = 0x84FF,
        DrawFramebufferBinding = 0x8CA6
    }

    [ComVisible(false)]
    public enum PixelFormat
    {
        DepthComponent = 0x1902,
        Rgb = 0x1907,
        Rgba = 0x1908,
        /// <summary>
        /// Bgra is the order Texture2D uses for byte images.
        /// </summary>
        Bgra = 0x80E1,
        Rg = 0x8227
    }

    [ComVisible(false)]
    public enum PixelInternalFormat
    {
        Rgb8 = 0x8051,
        Rgba8 = 0x8058,
        DepthComponent24 = 0x81A6,
        DepthComponent32 = 0x81A7,
        Rg16f = 0x822F,
        Rgba16f = 0x881A,
        Rgb16f = 0x881B
    }

    [ComVisible(false)]
    public enum PixelType
    {
        /// <summary>
        /// Same values as DataType.UnsignedByte and DataType.Float.
        /// </summary>
        UnsignedByte = 0x1401,
        Float = 0x1406
    }

    [ComVisible(false)]
    public enum PointerType
    {
        Int = 0x1404,
        Float = 0x1406
    }

    [ComVisible(false)]
    public enum ProgramParameter
    {
        /// <summary>
        /// Shader treats a reported 0 as a failed link.
        /// </summary>
        LinkStatus = 0x8B82,
        /// <summary>
        /// GL uses one token for both program and shader log lengths, so this matches
        /// ShaderParameter.InfoLogLength.
        /// </summary>
        InfoLogLength = 0x8B84
    }

    [ComVisible(false)]
    public enum ShaderParameter
    {
        /// <summary>
        /// ShaderStage treats a reported 0 as a failed compile.
        /// </summary>
        CompileStatus = 0x8B81,
        InfoLogLength = 0x8B84
    }

    [ComVisible(false)]
    public enum ShaderType
    {
        FragmentShader = 0x8B30,
        VertexShader = 0x8B31,
        GeometryShader = 0x8DD9,
        ComputeShader = 0x91B9
    }

    [ComVisible(false)]
    public enum TextureMinFilter
    {
        Linear = 0x2601,
        /// <summary>
        /// LinearMipmapLinear samples between mip levels, so the texture needs mipmaps such as
        /// those Texture2D generates for images.
        /// </summary>
        LinearMipmapLinear = 0x2703
    }

    [ComVisible(false)]
    public enum TextureParameterName
    {
        TextureMagFilter = 0x2800,
        TextureMinFilter = 0x2801,
        TextureWrapS = 0x2802,
        TextureWrapT = 0x2803,
        TextureWrapR = 0x8072,
        TextureMaxAnisotropyExt = 0x84FE
    }

    /// <summary>
    /// The cube map faces follow TextureCubeMapPositiveX in GL order, so callers add 0 to 5 to it.
    /// </summary>
    [ComVisible(false)]
    public enum TextureTarget
    {
        Texture2D = 0x0DE1,
        TextureCubeMap = 0x8513,
        TextureCubeMapPositiveX = 0x8515
    }

    [ComVisible(false)]
    public enum TextureUnit
    {
        Texture0 = 0x84C0
    }

    [ComVisible(false)]
    public enum TextureWrapMode
    {
        Repeat = 0x2901,
        ClampToEdge = 0x812F
    }

    /// <summary>
    /// Buffer targets and usage hints for the buffer calls.
    /// </summary>
    [ComVisible(false)]
    public enum VertexBufferObject
    {
        ArrayBuffer = 0x8892,
        StaticDraw = 0x88E4,
        ShaderStorageBuffer = 0x90D2
    }
}
