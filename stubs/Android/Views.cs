// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Text and Android.Graphics(.Drawables) views and colours (DESIGN.md §3).
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Views;
using SkiaSharp;

namespace Java.Lang
{
    public sealed class String : Object, ICharSequence
    {
        readonly string _s;

        public String(string s) { _s = s; }

        public override string ToString() => _s;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color Argb(int a, int r, int g, int b) => new Color { A = (byte)a, R = (byte)r, G = (byte)g, B = (byte)b };

        public static Color Rgb(int r, int g, int b) => Argb(255, r, g, b);
    }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public int Width() => Right - Left;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();
        internal int IntrinsicWidth, IntrinsicHeight;
        internal string Name;

        // Looks the id up in the app's Resource.Drawable and reads the packaged image's size, scaled
        // from mdpi to the phone's density.
        internal static Drawable FromResource(Context context, int id)
        {
            var app = context?.GetType().Assembly ?? DrateRix.Stubs.Phone.App;
            var name = app.GetTypes().Where(t => t.FullName.EndsWith(".Resource+Drawable"))
                .SelectMany(t => t.GetFields()).FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name
                ?? throw new InvalidOperationException($"Resource ID #0x{id:x} not found");
            using var stream = app.GetManifestResourceStream($"res/drawable/{name}.png")
                ?? throw new InvalidOperationException($"res/drawable/{name}.png is not packaged");
            using var codec = SKCodec.Create(stream);
            var density = (int)DrateRix.Stubs.Phone.Density;
            return new Drawable { Name = name, IntrinsicWidth = codec.Info.Width * density, IntrinsicHeight = codec.Info.Height * density };
        }
    }

    public sealed class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; }
    }
}

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action, float rawX) { Action = action; RawX = rawX; }

        public MotionEventActions Action { get; }
        public float RawX { get; }
    }

    public class View : Java.Lang.Object
    {
        IOnTouchListener _touchListener;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Left { get; internal set; }
        public int Right { get; internal set; }
        internal Color? BackgroundColor;

        public void SetBackgroundColor(Color color) { BackgroundColor = color; }

        public void SetOnTouchListener(IOnTouchListener l) { _touchListener = l; }

        // A touch goes to the listener first; one it does not consume is the view's own.
        internal bool DispatchTouchEvent(MotionEvent e) => _touchListener != null && _touchListener.OnTouch(this, e);

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        Java.Lang.ICharSequence _text;
        readonly Drawable[] _drawables = new Drawable[4];

        public TextView(Context context) : base(context) { }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => _text;
            set
            {
                _text = value;
                AfterTextChanged?.Invoke();
            }
        }

        public string Text
        {
            get => _text?.ToString() ?? "";
            set
            {
                if (value != Text)
                    TextFormatted = new Java.Lang.String(value);
            }
        }

        public float TextSize { get; set; }
        public ITransformationMethod TransformationMethod { get; set; }
        internal string Hint;
        internal Color? TextColor;
        internal event Action AfterTextChanged;

        // What the screen shows: the text through the transformation (masking) in force.
        internal string Shown => TransformationMethod?.Transform(Text) ?? Text;

        public void SetTextColor(Color color) { TextColor = color; }

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
            var ids = new[] { start, top, end, bottom };
            for (var i = 0; i < 4; i++)
            {
                var d = ids[i] == 0 ? null : Drawable.FromResource(Context, ids[i]);
                if (d != null)
                {
                    d.Bounds.Right = d.IntrinsicWidth;
                    d.Bounds.Bottom = d.IntrinsicHeight;
                }
                _drawables[i] = d;
            }
        }

        public Drawable[] GetCompoundDrawables() => (Drawable[])_drawables.Clone();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class SwitchCompat : Android.Widget.TextView
    {
        bool _checked;

        public SwitchCompat(Context context) : base(context) { }

        public string TextOn { get; set; }
        public string TextOff { get; set; }
        internal event Action CheckedChange;

        internal bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke();
            }
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public static class Html
    {
        sealed class Spanned : Java.Lang.Object, ISpanned
        {
            internal string Text;

            public override string ToString() => Text;
        }

        // The text without tags: white space collapses, <br> breaks a line, a paragraph ends with a blank line.
        public static ISpanned FromHtml(string source)
        {
            var s = Regex.Replace(source ?? "", @"\s+", " ");
            s = Regex.Replace(s, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"</(p|div|h\d)>", "\n\n", RegexOptions.IgnoreCase);
            s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
            return new Spanned { Text = string.Join("\n", s.Split('\n').Select(l => l.Trim())).Trim('\n') };
        }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
        string Transform(string source);
    }

    public sealed class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();

        public string Transform(string source) => new string('*', source.Length);
    }
}
