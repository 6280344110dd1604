// Stand-in for UnityEngine.UIElements styles (IStyle, Style* values, Length, Background; Unity engine, not available outside the editor).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
}

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum PickingMode { Position, Ignore }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum LengthUnit { Pixel, Percent }
    public enum BackgroundSizeType { Length, Cover, Contain }

    /// <summary>
    /// Has no static Length.Percent helper as Unity does, so a percentage must be built as new
    /// Length(v, LengthUnit.Percent). The implicit conversion from float always gives pixels.
    /// </summary>
    public struct Length : IEquatable<Length>
    {
        public Length(float value) : this(value, LengthUnit.Pixel) { }

        public Length(float value, LengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; set; }
        public LengthUnit unit { get; set; }

        public static implicit operator Length(float value) => new Length(value);
        public static bool operator ==(Length a, Length b) => a.value == b.value && a.unit == b.unit;
        public static bool operator !=(Length a, Length b) => !(a == b);
        public bool Equals(Length other) => this == other;
        public override bool Equals(object obj) => obj is Length l && this == l;
        public override int GetHashCode() => HashCode.Combine(value, unit);
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture) + (unit == LengthUnit.Percent ? "%" : "px");
    }

    /// <summary>
    /// Holds only a texture or a sprite; Unity's Background can also carry a render texture or a
    /// vector image.
    /// </summary>
    public struct Background : IEquatable<Background>
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }

        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public static Background FromSprite(Sprite s) => new Background { sprite = s };
        public static bool operator ==(Background a, Background b) => ReferenceEquals(a.texture, b.texture) && ReferenceEquals(a.sprite, b.sprite);
        public static bool operator !=(Background a, Background b) => !(a == b);
        public bool Equals(Background other) => this == other;
        public override bool Equals(object obj) => obj is Background b && this == b;
        public override int GetHashCode() => HashCode.Combine(texture, sprite);
    }

    public struct BackgroundSize
    {
        public BackgroundSize(BackgroundSizeType sizeType)
        {
            this.sizeType = sizeType;
            x = new Length(0f);
            y = new Length(0f);
        }

        public BackgroundSize(Length sizeX, Length sizeY)
        {
            sizeType = BackgroundSizeType.Length;
            x = sizeX;
            y = sizeY;
        }

        public BackgroundSizeType sizeType { get; set; }
        public Length x { get; set; }
        public Length y { get; set; }
    }

    // One inline style value: a value (keyword Undefined) or a keyword (Null = not set).
    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public T value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && EqualityComparer<T>.Default.Equals(a.value, b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public bool Equals(StyleEnum<T> other) => this == other;
        public override bool Equals(object obj) => obj is StyleEnum<T> o && this == o;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleLength : IEquatable<StyleLength>
    {
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
        public static bool operator ==(StyleLength a, StyleLength b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleLength a, StyleLength b) => !(a == b);
        public bool Equals(StyleLength other) => this == other;
        public override bool Equals(object obj) => obj is StyleLength o && this == o;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleFloat : IEquatable<StyleFloat>
    {
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { value = 0f; this.keyword = keyword; }
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleFloat a, StyleFloat b) => !(a == b);
        public bool Equals(StyleFloat other) => this == other;
        public override bool Equals(object obj) => obj is StyleFloat o && this == o;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
    }

    public struct StyleInt : IEquatable<StyleInt>
    {
        public StyleInt(int v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleInt(StyleKeyword keyword) { value = 0; this.keyword = keyword; }
        public int value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleInt(int v) => new StyleInt(v);
        public static implicit operator StyleInt(StyleKeyword k) => new StyleInt(k);
        public static bool operator ==(StyleInt a, StyleInt b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleInt a, StyleInt b) => !(a == b);
        public bool Equals(StyleInt other) => this == other;
        public override bool Equals(object obj) => obj is StyleInt o && this == o;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
    }

    public struct StyleColor : IEquatable<StyleColor>
    {
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
        public static bool operator ==(StyleColor a, StyleColor b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleColor a, StyleColor b) => !(a == b);
        public bool Equals(StyleColor other) => this == other;
        public override bool Equals(object obj) => obj is StyleColor o && this == o;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
    }

    public struct StyleBackground : IEquatable<StyleBackground>
    {
        public StyleBackground(Background v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
        public StyleBackground(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
        public static bool operator ==(StyleBackground a, StyleBackground b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleBackground a, StyleBackground b) => !(a == b);
        public bool Equals(StyleBackground other) => this == other;
        public override bool Equals(object obj) => obj is StyleBackground o && this == o;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
    }

    /// <summary>
    /// Defines no == or Equals, unlike Unity's StyleBackgroundSize and the other style structs
    /// here, so comparing two values falls back to struct field equality.
    /// </summary>
    public struct StyleBackgroundSize
    {
        public StyleBackgroundSize(BackgroundSize v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackgroundSize(StyleKeyword keyword) { value = default; this.keyword = keyword; }
        public BackgroundSize value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleBackgroundSize(BackgroundSize v) => new StyleBackgroundSize(v);
        public static implicit operator StyleBackgroundSize(StyleKeyword k) => new StyleBackgroundSize(k);
    }

    /// <summary>
    /// Declares only part of Unity's IStyle. There are no alignment, border radius, font, text,
    /// transform or transition properties.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleFloat opacity { get; set; }
        StyleColor color { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleBackgroundSize backgroundSize { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; }
        StyleLength fontSize { get; set; }
    }

    // The inline style of one element: every property starts unset (keyword Null).
    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength minWidth { get; set; } = StyleKeyword.Null;
        public StyleLength minHeight { get; set; } = StyleKeyword.Null;
        public StyleLength maxWidth { get; set; } = StyleKeyword.Null;
        public StyleLength maxHeight { get; set; } = StyleKeyword.Null;
        public StyleLength marginLeft { get; set; } = StyleKeyword.Null;
        public StyleLength marginTop { get; set; } = StyleKeyword.Null;
        public StyleLength marginRight { get; set; } = StyleKeyword.Null;
        public StyleLength marginBottom { get; set; } = StyleKeyword.Null;
        public StyleLength paddingLeft { get; set; } = StyleKeyword.Null;
        public StyleLength paddingTop { get; set; } = StyleKeyword.Null;
        public StyleLength paddingRight { get; set; } = StyleKeyword.Null;
        public StyleLength paddingBottom { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleFloat flexShrink { get; set; } = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleColor color { get; set; } = StyleKeyword.Null;
        public StyleColor backgroundColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderLeftColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderTopColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderRightColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderBottomColor { get; set; } = StyleKeyword.Null;
        public StyleFloat borderLeftWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderRightWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderBottomWidth { get; set; } = StyleKeyword.Null;
        public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;
        public StyleBackgroundSize backgroundSize { get; set; } = StyleKeyword.Null;
        public StyleColor unityBackgroundImageTintColor { get; set; } = StyleKeyword.Null;
        public StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; } = StyleKeyword.Null;
        public StyleLength fontSize { get; set; } = StyleKeyword.Null;
    }

    /// <summary>
    /// Declares only part of Unity's IResolvedStyle; margins, paddings, borders and font size
    /// cannot be read back here.
    /// </summary>
    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        Visibility visibility { get; }
        Position position { get; }
        float opacity { get; }
        float left { get; }
        float top { get; }
        float width { get; }
        float height { get; }
        float flexGrow { get; }
        Color color { get; }
        Color backgroundColor { get; }
        Color unityBackgroundImageTintColor { get; }
        Background backgroundImage { get; }
    }

    // Reads back the inline style with Unity's defaults (no style sheets, no layout engine).
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        readonly VisualElement m_Element;

        public ResolvedStyle(VisualElement element) { m_Element = element; }

        IStyle s => m_Element.style;
        /// <summary>
        /// Only Undefined counts as set, so Initial, Auto, None and Null all fall back to the
        /// defaults below. For color and visibility, that fallback is the parent's value. In Unity,
        /// Initial gives the initial value instead: color set to Initial under a red parent reads
        /// red here but black in Unity.
        /// </summary>
        static bool Set(StyleKeyword k) => k == StyleKeyword.Undefined;

        public DisplayStyle display => Set(s.display.keyword) ? s.display.value : DisplayStyle.Flex;
        public Visibility visibility => Set(s.visibility.keyword) ? s.visibility.value
            : (m_Element.hierarchy.parent != null ? m_Element.hierarchy.parent.resolvedStyle.visibility : Visibility.Visible);
        public Position position => Set(s.position.keyword) ? s.position.value : Position.Relative;
        public float opacity => Set(s.opacity.keyword) ? s.opacity.value : 1f;
        public float left => m_Element.layout.x;
        public float top => m_Element.layout.y;
        public float width => m_Element.layout.width;
        public float height => m_Element.layout.height;
        public float flexGrow => Set(s.flexGrow.keyword) ? s.flexGrow.value : 0f;
        public Color color => Set(s.color.keyword) ? s.color.value
            : (m_Element.hierarchy.parent != null ? m_Element.hierarchy.parent.resolvedStyle.color : Color.black);
        public Color backgroundColor => Set(s.backgroundColor.keyword) ? s.backgroundColor.value : new Color(0f, 0f, 0f, 0f);
        public Color unityBackgroundImageTintColor => Set(s.unityBackgroundImageTintColor.keyword) ? s.unityBackgroundImageTintColor.value : Color.white;
        public Background backgroundImage => Set(s.backgroundImage.keyword) ? s.backgroundImage.value : default;
    }
}
