/*
 * Holds a five-part version and converts it to and from dotted text. TryParse matches the text
 * with a regular expression and fills absent trailing parts with zero. Parse wraps it so that text
 * that does not match, or has a part too large for an int, yields Zero instead of failing. ToString
 * writes the parts back with padding, and the ordering operators build on Equals and on >, which
 * compares parts from Major down to Hour.
 */
using System.Text.RegularExpressions;

namespace Evbevan.Applications {
    public struct ApplicationVersion {
        /// <summary>
        /// Stands both for the all-zero version and for the result of a failed parse, so callers
        /// cannot tell "0" from unreadable text.
        /// </summary>
        public static ApplicationVersion Zero { get; } = new ApplicationVersion(0, 0, 0, 0, 0);

        /// <summary>
        /// Numero di versione del Prodotto.
        /// </summary>
        public int Major { get; }

        /// <summary>
        /// Revisione da associare ad una major release.
        /// Tipicamente una versione di correzione incrementale in termini di data (Anno. Mese. Giorno. Ora).
        /// </summary>
        public int Year { get; }
        public int Month { get; }
        public int Day { get; }
        public int Hour { get; }

        public static bool TryParse(string pStringVersion, out ApplicationVersion pVersion) {
            // Dotted parts fill Major, Year, Month, Day and Hour from left to right; more than
            // five parts, a sign or any other character makes the match fail.
            Regex vRegExpApplicationVersion = new Regex(@"^(?<major>\d+)(?:\.(?<year>\d+))?(?:\.(?<month>\d+))?(?:\.(?<day>\d+))?(?:\.(?<hour>\d+))?$");
            // Null is matched as empty text, which fails because Major needs at least one digit.
            Match vMatch = vRegExpApplicationVersion.Match(pStringVersion ?? string.Empty);

            if (vMatch.Success) {
                try {
                    // Groups that took no part in the match read as zero, so "3.2024.5" becomes 3,
                    // 2024, 5, 0, 0.
                    int vMajor = vMatch.Groups["major"].Success ? int.Parse(vMatch.Groups["major"].Value) : 0;
                    int vYear = vMatch.Groups["year"].Success ? int.Parse(vMatch.Groups["year"].Value) : 0;
                    int vMonth = vMatch.Groups["month"].Success ? int.Parse(vMatch.Groups["month"].Value) : 0;
                    int vDay = vMatch.Groups["day"].Success ? int.Parse(vMatch.Groups["day"].Value) : 0;
                    int vHour = vMatch.Groups["hour"].Success ? int.Parse(vMatch.Groups["hour"].Value) : 0;
                    pVersion = new ApplicationVersion(vMajor, vYear, vMonth, vDay, vHour);
                    return true;
                } catch (System.OverflowException) {
                    // A part too long for an int is refused like any other unreadable text.
                }
            }
            pVersion = Zero;
            return false;
        }

        public static ApplicationVersion Parse(string pStringVersion) {
            return TryParse(pStringVersion, out ApplicationVersion vParsedApplicationVersion) ? vParsedApplicationVersion : Zero;
        }
        public ApplicationVersion(int pMajor, int pYear, int pMonth, int pDay, int pHour) {
            Major = pMajor;
            Year = pYear;
            Month = pMonth;
            Day = pDay;
            Hour = pHour;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override string ToString() {
            // Padding sets only a minimum width: Year prints at least four digits and the others
            // two, so 3, 2024, 5, 0, 0 prints as "3.2024.05.00.00".
            return $"{Major}.{Year:0000}.{Month:00}.{Day:00}.{Hour:00}";
        }

        public override bool Equals(object pObj) {
            bool vEqual = false;
            if (pObj is ApplicationVersion vApplicationVersion) {
                // Two values are equal only when all five parts match.
                vEqual = Major == vApplicationVersion.Major && Year == vApplicationVersion.Year && Month == vApplicationVersion.Month && Day == vApplicationVersion.Day && Hour == vApplicationVersion.Hour;
            }

            return vEqual;
        }

        public static bool operator ==(ApplicationVersion pVersionA, ApplicationVersion pVersionB) {
            return pVersionA.Equals(pVersionB);
        }

        public static bool operator !=(ApplicationVersion pVersionA, ApplicationVersion pVersionB) {
            return !(pVersionA == pVersionB);
        }

        public static bool operator >=(ApplicationVersion pVersionA, ApplicationVersion pVersionB) {
            return pVersionA == pVersionB || pVersionA > pVersionB;
        }

        public static bool operator <=(ApplicationVersion pVersionA, ApplicationVersion pVersionB) {
            return pVersionA == pVersionB || pVersionA < pVersionB;
        }

        /// <summary>
        /// The first part that differs, checked from Major to Hour, decides the result, so
        /// 2.2024.05.17.09 is greater than 2.2024.05.16.23 despite its smaller Hour. When all parts
        /// are equal, or only Hour is smaller, the result stays false.
        /// </summary>
        public static bool operator >(ApplicationVersion pVersionA, ApplicationVersion pVersionB) {
            bool vBigger = false;

            if (pVersionA.Major > pVersionB.Major) {
                vBigger = true;
            } else if (pVersionA.Major < pVersionB.Major) {
                vBigger = false;
            } else if (pVersionA.Year > pVersionB.Year) {
                vBigger = true;
            } else if (pVersionA.Year < pVersionB.Year) {
                vBigger = false;
            } else if (pVersionA.Month > pVersionB.Month) {
                vBigger = true;
            } else if (pVersionA.Month < pVersionB.Month) {
                vBigger = false;
            } else if (pVersionA.Day > pVersionB.Day) {
                vBigger = true;
            } else if (pVersionA.Day < pVersionB.Day) {
                vBigger = false;
            } else if (pVersionA.Hour > pVersionB.Hour) {
                vBigger = true;
            }

            return vBigger;
        }

        public static bool operator <(ApplicationVersion pVersionA, ApplicationVersion pVersionB) {
            // Defined as neither greater nor equal, so exactly one of <, == and > holds for any
            // pair.
            return !(pVersionA > pVersionB) && !(pVersionA == pVersionB);
        }
    }
}
