/*
 * Keeps the engine's title, compile date and an extra version text in static fields and builds
 * display strings from them. Setting any property changes what the three methods return.
 */
using System;
using JalveLia.DotNetHelpers;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// Title, version and copyright information of the engine.
    /// </summary>
    internal class TNWEng_Version
    {
        private static string fTitle = "NetWeaver2 Engine";
        private static string fVersionAncillary = "";
        private static string fCompileDate = "2019.12.08";

        public static string CompileDate
        {
            get
            {
                return fCompileDate;
            }
            set
            {
                fCompileDate = value;
            }
        }
        public static string Title
        {
            get
            {
                return fTitle;
            }
            set
            {
                fTitle = value;
            }
        }
        public static string VersionAncillary
        {
            get
            {
                return fVersionAncillary;
            }
            set
            {
                fVersionAncillary = value;
            }
        }
        /// <summary>
        /// Takes the first four characters of the compile date, so CompileDate must be set to a
        /// string of at least four characters or Substring throws.
        /// </summary>
        public static string Copyright()
        {
            return $"? 1991-{fCompileDate.Substring(0, 4)} Example Software";

        }

        public static string TitleWithVersion()
        {
            // Trim drops the trailing space when VersionAncillary is empty: a title "T" and a date
            // "D" give "T - D".
            return $"{fTitle} - {fCompileDate} {fVersionAncillary}".Trim();
        }

        public static string Version()
        {
            return $"{fCompileDate} {fVersionAncillary}".Trim();
        }
    }
    }
