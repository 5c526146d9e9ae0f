/*
 * Maps bracket and separator kinds to the characters used to detect and rebuild user names.
 * Opening brackets and separators are dictionary entries read by the factory and the cleaners,
 * while closing brackets come from GetComplementaryBracket.
 */
using System.Collections.Generic;

namespace galsaRio.Logic
{
    public class UserNameUtils
    {
        public static Dictionary<BracketType, string> BracketTypes = new Dictionary<BracketType, string>()
        {
            {BracketType.Angle,"<"},
            {BracketType.Curly,"{"},
            {BracketType.Round,"("},
            {BracketType.Square, "[" } };
        
        public static Dictionary<SeparatorType, string> SeparatorTypes = new Dictionary<SeparatorType, string>()
        {
            {SeparatorType.Comma, "," },
            {SeparatorType.SemiColon, ";"} };

        public static string GetComplementaryBracket(BracketType btype)
        {
            // Kinds without a case, such as None, get an empty string, which EnclosedUserName
            // treats as having no closing bracket.
            string key = string.Empty;
            switch (btype)
            {
                case BracketType.Square:
                    key = "]";
                    break;
                case BracketType.Angle:
                    key = ">";
                    break;
                case BracketType.Curly:
                    key = "}";
                    break;
                case BracketType.Round:
                    key = ")";
                    break;
            }

            return key;
        }
    }
}
