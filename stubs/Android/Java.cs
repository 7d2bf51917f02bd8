// Stand-in for the Java.Lang and Java.Util bindings of Mono.Android (DESIGN.md §3).
using System;
using System.Globalization;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose() { }
    }

    public interface ICharSequence
    {
    }

    public sealed class Class : Object
    {
        public static Class FromType(Type type) => new Class();
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly string _name;

        Locale(string name) { _name = name; }

        // The device language is the one the phone runs under (LANG), in Java's "es_ES" form.
        public static Locale Default => new Locale(CultureInfo.CurrentUICulture.Name.Replace('-', '_'));

        public override string ToString() => _name;
    }
}
