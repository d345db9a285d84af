using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The shell object's shortcut part: CreateShortcut gives a shortcut that Save writes as a
    /// Shell Link (.lnk) file pointing at TargetPath.
    /// </summary>
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        public WshShortcut(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }

        public string Description { get; set; }

        public string TargetPath { get; set; }

        /// <summary>
        /// Header, the link info with the target as local base path, and the description as the
        /// name string (HasLinkInfo, HasName, IsUnicode).
        /// </summary>
        public void Save()
        {
            byte[] basePath = Encoding.Default.GetBytes(TargetPath + "\0");
            using (BinaryWriter writer = new BinaryWriter(File.Create(FullName)))
            {
                writer.Write(0x4C);
                writer.Write(LinkClsid.ToByteArray());
                writer.Write(0x2 | 0x4 | 0x80);
                writer.Write(Directory.Exists(TargetPath) ? 0x10 : 0x80);
                writer.Write(new byte[24]);
                writer.Write(0);
                writer.Write(0);
                writer.Write(1);
                writer.Write(new byte[12]);

                int volumeIdSize = 0x11;
                writer.Write(0x1C + volumeIdSize + basePath.Length + 1);
                writer.Write(0x1C);
                writer.Write(1);
                writer.Write(0x1C);
                writer.Write(0x1C + volumeIdSize);
                writer.Write(0);
                writer.Write(0x1C + volumeIdSize + basePath.Length);
                writer.Write(volumeIdSize);
                writer.Write(3);
                writer.Write(0);
                writer.Write(0x10);
                writer.Write((byte)0);
                writer.Write(basePath);
                writer.Write((byte)0);

                string name = Description ?? "";
                writer.Write((ushort)name.Length);
                writer.Write(Encoding.Unicode.GetBytes(name));
                writer.Write(0);
            }
        }
    }
}
