/*
 * A ScriptableObject asset holding a four-part version number (major, minor, build, revision). It
 * can format the version as text, step it up with rollover, or parse it back from text.
 */
using UnityEngine;
using System;

namespace Velverix.Utilities
{
    public class BuildVersion : ScriptableObject
    {
        public int m_major;
        public int m_minor;
        public int m_build;
        public int m_revision;

        public static readonly string AssetName = "BuildVersion";

        /// <summary>
        /// NotEditable keeps the asset from being edited in the Inspector, so the values change
        /// only through code.
        /// </summary>
        void OnEnable()
        {
            hideFlags = HideFlags.NotEditable;
        }

        public int Major
        {
            get{ return m_major; }
            set{ m_major = value; }
        }

        public int Minor
        {
            get{ return m_minor; }
            set{ m_minor = value; }
        }

        public int Build
        {
            get{ return m_build; }
            set{ m_build = value; }
        }

        public int Revision
        {
            get{ return m_revision; }
            set{ m_revision = value; }
        }

        public string GetVersionNumber()
        {
            return m_major + "." + m_minor + "." + m_build.ToString("00") + "." + m_revision.ToString("000");
        }

        public void IncrementVersionNumber()
        {
            ++m_revision;
            if(m_revision >= 999)
            {
                m_revision = 0;
                ++m_build;
            }
            if(m_build >= 99)
            {
                m_build = 0;
                ++m_minor;
            }
            if(m_minor >= 9)
            {
                m_minor = 0;
                ++m_major;
            }
        }

        // assume format: '+x.+x.##.###'
        public void ParseVersion(string version)
        {
            string[] splitVersion = version.Split('.');
            // The fields are reset before parsing, so missing or unparsable parts keep their
            // defaults. For example, "2.x.5" gives 2.0.5.1.
            SetDefault();

            if(splitVersion.Length >= 1)
            {
                try
                {
                    m_major = Convert.ToInt32(splitVersion[0]);
                }
                catch {}
            }
            if(splitVersion.Length >= 2)
            {
                try
                {
                    m_minor = Convert.ToInt32(splitVersion[1]);
                }
                catch {}
            }
            if(splitVersion.Length >= 3)
            {
                try
                {
                    m_build = Convert.ToInt32(splitVersion[2]);
                }
                catch {}
            }
            if(splitVersion.Length >= 4)
            {
                try
                {
                    m_revision = Convert.ToInt32(splitVersion[3]);
                }
                catch {}
            }
        }

        public void SetDefault()
        {
            m_major = 0;
            m_minor = 0;
            m_build = 1;
            m_revision = 1;
        }
    }
}
