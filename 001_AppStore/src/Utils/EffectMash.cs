/*
 * Turns on the blur-behind accent for a WPF window through the user32
 * SetWindowCompositionAttribute entry point. SetWindowEffectMash builds an AccentPolicy in the
 * blur-behind state and copies it into unmanaged memory. It then points a
 * WindowCompositionAttributeData at that memory, hands it to user32 and frees the block. The
 * private enums and structs mirror the native layouts, so their field order and sizes must stay as
 * they are.
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;
using System;
using System.Windows.Media.Converters;
using System.Windows.Media.Effects;


namespace AppStore.Utils
{
public class EffectMash
{    
    
    #region 生成毛玻璃磨砂效果
    //原型是 BOOL WINAPI SetWindowCompositionAttribute(_In_ HWND hWnd, _In_ WINCOMPATTRDATA * pAttrData);
    //其中WINCOMPATTRDATA 是自定义结构体.
    //SetWindowCompositionAttribute—渲染画面样式,包括各种窗口样式效果。
    //hWnd窗口对象的handle指针
    //pAttrData第二个参数
    [DllImport("user32.dll", EntryPoint = "SetWindowCompositionAttribute")]

    private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

    
    public static void SetWindowEffectMash(Window window)
    {
        // The window needs a native handle already, for example after SourceInitialized; before
        // that, WindowInteropHelper.Handle is IntPtr.Zero.
        IntPtr windowHandle = new WindowInteropHelper(window).Handle;
        
        
        var accentPolicy = new AccentPolicy();
        // Marshal.SizeOf gives the unmanaged size: four 4-byte fields, so 16 bytes, which is later
        // passed as SizeOfData.
        var accentPolicyStructureSize = Marshal.SizeOf(accentPolicy);//获取AccentPolicy结构体大小
     
        
        accentPolicy.AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND;//ACCENT_ 开头的枚举定义样式
        
        // The native call reads the policy through a pointer, so the struct is copied into
        // unmanaged memory first. fDeleteOld is false because the freshly allocated block holds
        // nothing to release.
        var accentPolicyPtr = Marshal.AllocHGlobal(accentPolicyStructureSize);//分配非托管内存空间存放AccentPolicy结构体数据
        Marshal.StructureToPtr(accentPolicy, accentPolicyPtr, false);//（source,destination,fDeleteOld）
        var compositionAttributeData = new WindowCompositionAttributeData();//实例化通用结构体，渲染结构体数据，包含前面的样式
        compositionAttributeData.Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY;//指定样式,ACCENT_POLICY
        //accentPolicy.AccentState属性为毛玻璃效果
        compositionAttributeData.SizeOfData = accentPolicyStructureSize;
        compositionAttributeData.Data = accentPolicyPtr;
        SetWindowCompositionAttribute(windowHandle, ref compositionAttributeData);//将渲染好的数据交给Windows窗体管理
        // Freed once the call returns, so each invocation allocates and releases its own block.
        Marshal.FreeHGlobal(accentPolicyPtr);//回收加载AccentPolicy结构体分配的空间
    }

    //AccentPolicy—渲染结构体，将渲染的样式定义
    //AccentState样式
    private enum AccentState
    {
        ACCENT_DISABLED = 0,
        ACCENT_ENABLE_GRADIENT = 1,
        ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
        ACCENT_ENABLE_BLURBEHIND = 3,
        ACCENT_ENABLE_ACRYLICBLURBEHIND = 4,
        ACCENT_INVALID_STATE = 5
    };
    private enum WindowCompositionAttribute
    {
        /// <summary>
        /// Only the accent-policy attribute is needed, so the enum holds just this one value.
        /// </summary>
        WCA_ACCENT_POLICY = 19
    }
    /// <summary>
    /// Structs are laid out sequentially by default, so this field order is the order the native
    /// side reads.
    /// </summary>
    private struct AccentPolicy
    {
        public AccentState AccentState;
        public int AccentFlags;
        public int GradientColor;
        public int AnimationId;
    }
    /// <summary>
    /// Data must point at a marshalled AccentPolicy, and SizeOfData must equal that struct's
    /// unmanaged size.
    /// </summary>
    private struct WindowCompositionAttributeData
    {
        public WindowCompositionAttribute Attribute;
        public IntPtr Data;
        public int SizeOfData;
    }
    #endregion
    

}

}
