#pragma warning disable XFADPI0011 // AvaloniaXamlIlTrimmingIncompatibleTypeReference
namespace CompiledAvaloniaXaml {
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class AvaloniaResources {
        public static unsafe void PopulateColors(global::System.IServiceProvider sp, global::Avalonia.Controls.ResourceDictionary target) {
            var __ictx = new global::CompiledAvaloniaXaml.XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(sp, new object[]{AvaloniaResources.ColorsNamespaceInfo.Singleton}, "avares://PelvoTo/Styles/Colors.axaml");
            __ictx.RootObject = target;
            __ictx.IntermediateRoot = target;
            var root = target;
            var __parent_0 = (Avalonia.Controls.ResourceDictionary)target;
            __parent_0.EnsureCapacity(__parent_0.Count + 5);
            #pragma warning disable 436
            var __light = new global::Avalonia.Controls.ResourceDictionary();
            __light.EnsureCapacity(__light.Count + 25);
            ((global::Avalonia.Controls.IThemeVariantProvider)__light).Key = global::Avalonia.Styling.ThemeVariant.Light;
            __light.AddDeferred((object)"Bo.Background", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_1), __ictx));
            __light.AddDeferred((object)"Bo.Panel", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_2), __ictx));
            __light.AddDeferred((object)"Bo.Card", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_3), __ictx));
            __light.AddDeferred((object)"Bo.Foreground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_4), __ictx));
            __light.AddDeferred((object)"Bo.Muted", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_5), __ictx));
            __light.AddDeferred((object)"Bo.MutedForeground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_6), __ictx));
            __light.AddDeferred((object)"Bo.Subtle", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_7), __ictx));
            __light.AddDeferred((object)"Bo.Border", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_8), __ictx));
            __light.AddDeferred((object)"Bo.Input", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_9), __ictx));
            __light.AddDeferred((object)"Bo.Primary", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_10), __ictx));
            __light.AddDeferred((object)"Bo.PrimaryHover", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_11), __ictx));
            __light.AddDeferred((object)"Bo.PrimaryForeground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_12), __ictx));
            __light.AddDeferred((object)"Bo.Accent", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_13), __ictx));
            __light.AddDeferred((object)"Bo.AccentForeground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_14), __ictx));
            __light.AddDeferred((object)"Bo.Brand", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_15), __ictx));
            __light.AddDeferred((object)"Bo.Success", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_16), __ictx));
            __light.AddDeferred((object)"Bo.SuccessSoft", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_17), __ictx));
            __light.AddDeferred((object)"Bo.Warning", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_18), __ictx));
            __light.AddDeferred((object)"Bo.WarningSoft", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_19), __ictx));
            __light.AddDeferred((object)"Bo.Danger", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_20), __ictx));
            __light.AddDeferred((object)"Bo.DangerSoft", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_21), __ictx));
            __light.AddDeferred((object)"Bo.Info", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_22), __ictx));
            __light.AddDeferred((object)"Bo.InfoSoft", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_23), __ictx));
            __light.AddDeferred((object)"Bo.SidebarActive", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_24), __ictx));
            __light.AddDeferred((object)"Bo.Hatch", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_25), __ictx));
            __parent_0.ThemeDictionaries.Add(global::Avalonia.Styling.ThemeVariant.Light, (global::Avalonia.Controls.IThemeVariantProvider)__light);
            var __dark = new global::Avalonia.Controls.ResourceDictionary();
            __dark.EnsureCapacity(__dark.Count + 25);
            ((global::Avalonia.Controls.IThemeVariantProvider)__dark).Key = global::Avalonia.Styling.ThemeVariant.Dark;
            __dark.AddDeferred((object)"Bo.Background", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_26), __ictx));
            __dark.AddDeferred((object)"Bo.Panel", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_27), __ictx));
            __dark.AddDeferred((object)"Bo.Card", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_28), __ictx));
            __dark.AddDeferred((object)"Bo.Foreground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_29), __ictx));
            __dark.AddDeferred((object)"Bo.Muted", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_30), __ictx));
            __dark.AddDeferred((object)"Bo.MutedForeground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_31), __ictx));
            __dark.AddDeferred((object)"Bo.Subtle", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_32), __ictx));
            __dark.AddDeferred((object)"Bo.Border", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_33), __ictx));
            __dark.AddDeferred((object)"Bo.Input", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_34), __ictx));
            __dark.AddDeferred((object)"Bo.Primary", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_35), __ictx));
            __dark.AddDeferred((object)"Bo.PrimaryHover", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_36), __ictx));
            __dark.AddDeferred((object)"Bo.PrimaryForeground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_37), __ictx));
            __dark.AddDeferred((object)"Bo.Accent", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_38), __ictx));
            __dark.AddDeferred((object)"Bo.AccentForeground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_39), __ictx));
            __dark.AddDeferred((object)"Bo.Brand", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_40), __ictx));
            __dark.AddDeferred((object)"Bo.Success", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_41), __ictx));
            __dark.AddDeferred((object)"Bo.SuccessSoft", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_42), __ictx));
            __dark.AddDeferred((object)"Bo.Warning", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_43), __ictx));
            __dark.AddDeferred((object)"Bo.WarningSoft", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_44), __ictx));
            __dark.AddDeferred((object)"Bo.Danger", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_45), __ictx));
            __dark.AddDeferred((object)"Bo.DangerSoft", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_46), __ictx));
            __dark.AddDeferred((object)"Bo.Info", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_47), __ictx));
            __dark.AddDeferred((object)"Bo.InfoSoft", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_48), __ictx));
            __dark.AddDeferred((object)"Bo.SidebarActive", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_49), __ictx));
            __dark.AddDeferred((object)"Bo.Hatch", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_50), __ictx));
            __parent_0.ThemeDictionaries.Add(global::Avalonia.Styling.ThemeVariant.Dark, (global::Avalonia.Controls.IThemeVariantProvider)__dark);
            __parent_0.AddDeferred((object)"Bo.Hero", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)(&XamlClosure_1.Build_51), __ictx));
            ((global::System.Collections.Generic.IDictionary<object, object>)target).Add((object)"Bo.RadiusMd", (object)new global::Avalonia.CornerRadius(10));
            ((global::System.Collections.Generic.IDictionary<object, object>)target).Add((object)"Bo.RadiusLg", (object)new global::Avalonia.CornerRadius(14));
            ((global::System.Collections.Generic.IDictionary<object, object>)target).Add((object)"Bo.RadiusXl", (object)new global::Avalonia.CornerRadius(18));
            ((global::System.Collections.Generic.IDictionary<object, object>)target).Add((object)"Bo.Radius2xl", (object)new global::Avalonia.CornerRadius(24));
            if (root is global::Avalonia.StyledElement) {
                global::Avalonia.Controls.NameScope.SetNameScope((global::Avalonia.StyledElement)root, __ictx.AvaloniaNameScope);
            }
            __ictx.AvaloniaNameScope.Complete();
            #pragma warning restore 436
        }
        public static global::Avalonia.Controls.ResourceDictionary BuildColors(global::System.IServiceProvider sp) {
            var __rv = new global::Avalonia.Controls.ResourceDictionary();
            PopulateColors(sp, __rv);
            return __rv;
        }
    }
}
#pragma warning restore XFADPI0011 // AvaloniaXamlIlTrimmingIncompatibleTypeReference
