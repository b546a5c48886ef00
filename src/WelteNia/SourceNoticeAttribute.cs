/*
 * Marks each class of the mod with where its source can be read and reused, so the notice travels
 * with the compiled classes.
 */
using System;

namespace WelteNia
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal sealed class SourceNoticeAttribute : Attribute
    {
        public SourceNoticeAttribute(string notice) { Notice = notice; }

        internal string Notice { get; }
    }
}
