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

    // A drawable's bounds: from the left edge (0) to Right.
    public sealed class Rect : Java.Lang.Object
    {
        internal int Right;

        public int Width() => Right;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();
        internal string Name;

        // Looks the id up in the app's Resource.Drawable; its intrinsic bounds are the packaged image's
        // width, scaled from mdpi to the phone's density.
        internal static Drawable FromResource(Context context, int id)
        {
            var app = context.GetType().Assembly;
            var name = app.GetTypes().Where(t => t.FullName.EndsWith(".Resource+Drawable"))
                .SelectMany(t => t.GetFields()).FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name
                ?? throw new InvalidOperationException($"Resource ID #0x{id:x} not found");
            using var stream = app.GetManifestResourceStream($"res/drawable/{name}.png")
                ?? throw new InvalidOperationException($"res/drawable/{name}.png is not packaged");
            using var codec = SKCodec.Create(stream);
            return new Drawable { Name = name, Bounds = { Right = codec.Info.Width * (int)DrateRix.Stubs.Phone.Density } };
        }
    }

    public sealed class ColorDrawable : Drawable
    {
        /// <summary>
        /// The colour is dropped in this stub, while Android's ColorDrawable keeps it and fills its
        /// bounds with it.
        /// </summary>
        public ColorDrawable(Color color) { }
    }
}

namespace Android.Views
{
    public enum MotionEventActions
    {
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
        public int Right { get; internal set; }

        // The screen shows no native colours.
        public void SetBackgroundColor(Color color) { }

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
        Drawable[] _drawables = new Drawable[4];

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
                // Setting the same text again does nothing in this stub, while Android's setText
                // replaces the text and notifies its watchers every time.
                if (value != Text)
                    TextFormatted = new Java.Lang.String(value);
            }
        }

        public float TextSize { get; set; }
        public ITransformationMethod TransformationMethod { get; set; }
        internal event Action AfterTextChanged;

        // What the screen shows: the text through the transformation (masking) in force.
        internal string Shown => TransformationMethod?.Transform(Text) ?? Text;

        /// <summary>
        /// The colour is ignored in this stub, while Android's TextView paints its text with it.
        /// </summary>
        public void SetTextColor(Color color) { }

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
            => _drawables = new[] { start, top, end, bottom }.Select(id => id == 0 ? null : Drawable.FromResource(Context, id)).ToArray();

        public Drawable[] GetCompoundDrawables() => _drawables;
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
            // Styling such as bold, italics and links is dropped here, while Android's
            // Html.fromHtml keeps it as spans on the returned Spanned.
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

        /// <summary>
        /// Masks each character with '*' here, while Android's password transformation shows dots.
        /// </summary>
        public string Transform(string source) => new string('*', source.Length);
    }
}
