using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimpleTextParser
{
    internal class TextParser
    {
        // extract a token optionally surrounded by single or double quotation marks.
        // At the end of the text GetToken returns this token.
        public static string EndOfFileToken = @"""EOF""";

        public int pos = 0;             // index into text
        public char[] text;             // text to parse
        public int line = 1;
        /// <summary>
        /// Zero means there is no line-comment character. When it is set, that character at the
        /// start of a token drops the rest of its line.
        /// </summary>
        public char commentChar = (char)0;

        /// <summary>
        /// This only matters once a token has started. When false, a CR or LF that ends a token is
        /// consumed along with it. When true, the break is left in the text, and a break reached
        /// with nothing collected, as after a commentChar comment, is returned as its own token.
        /// </summary>
        public bool pickLinefeeds = true;
        public TextParser(string stext)
        {
            pos = 0;
            text = stext.ToCharArray();
        }

        // skip spaces, tabs and end-of-lines
        public void EatWhitespace()
        {
            // Only LF advances the line count, so CR-LF text counts one line per break.
            while (pos < text.Length)
            {
                if (" \t\n\r".IndexOf(text[pos]) == -1)
                    break;

                if (text[pos] == '\n')
                    IncLine();

                ++pos;
            }
        }

        private void IncLine()
        {
            ++line;
        }

        // skip rest of line.
        private void EatLine(StringBuilder s = null)
        {
            // Stops on the linefeed without consuming it, so the next read starts with that
            // linefeed.
            while (pos < text.Length)
            {
                if (text[pos] == '\n')
                    break;

                if (s != null)
                    s.Append(text[pos]);

                ++pos;
            }
        }

        /// <summary>
        /// Returns the rest of the current line without its linefeed and leaves pos on the
        /// linefeed.
        /// </summary>
        public string EatLine()
        {
            StringBuilder s = new StringBuilder(256);
            EatLine(s);
            return s.ToString();
        }

        // get next token (optionally quoted)
        public string GetToken()
        {
            StringBuilder s = new StringBuilder(1024);
            char c;
            char startQuote = (char)0;

            bool bVerbatim = false;
            bool bComment = false;

            // Leading whitespace, line breaks included, is skipped here whatever pickLinefeeds
            // says.
            EatWhitespace();

            while (true)
            {
                // Reaching the end ends any token in progress, including an unfinished string or
                // block comment.
                if (pos == text.Length)
                    break;

                c = text[pos++];
                // inside a block comment ?
                if (bComment)
                {
                    s.Append(c);

                    if (c == '*' && pos != text.Length && 
                        text[pos] == '/')
                    {
                        pos++;
                        s.Append('/');
                        break;
                    }

                    continue;
                }
                // verbatim string constant ?
                if (bVerbatim)
                {
                    // In a verbatim string a doubled quote stands for one quote and a single quote
                    // ends the string; @"a""b" gives the token a"b.
                    if (c == '\"')
                    {
                        if (pos == text.Length || text[pos] != '\"')
                            break;

                        ++pos;
                    }

                    if (c == '\n')
                        IncLine();

                    s.Append(c);
                    continue;
                }

                // Inside a quoted string every character up to the matching quote is kept,
                // including the other kind of quote. A linefeed ends the string early.
                if (startQuote != (char)0 && c != startQuote)
                {
                    if (c == '\n')
                    {
                        IncLine();
                        break;
                    }

                    // Only a backslash followed by the opening quote, n, r or another backslash is
                    // translated. For any other character pos steps back and forward again, so the
                    // backslash is kept and the next character is read normally: 'a\tb' gives
                    // a\tb.
                    if (c == '\\' && pos != text.Length)
                    {
                        // check for \" etc. in a character string
                        if (text[pos] == startQuote)
                        {
                            c = startQuote;
                            ++pos;
                        }
                        else
                        {
                            switch (text[pos])
                            {
                                case 'n': c = '\n'; break;
                                case 'r': c = '\r'; break;
                                case '\\': c = '\\'; break;
                                default: --pos; break;
                            }

                            ++pos;
                        }
                    }

                    s.Append(c);
                    continue;
                }
                else
                {
                    // A skipped linefeed still ends a pending identifier.
                    if (c == '\r' && !pickLinefeeds)
                    {
                        if (s.Length != 0)
                            break;
                        continue;
                    }
                  
                    if (c == '\n')
                    {
                        ++line;
                        if (!pickLinefeeds)
                        {
                            if (s.Length != 0)
                                break;
                            continue;
                        }
                    }

                    // closing quote
                    if (startQuote != (char)0 && c == startQuote)
                    {
                        // The closing quote is consumed and not kept. An empty pair such as ''
                        // returns an empty string, which differs from the end-of-text token.
                        if (s.Length != 0)
                            break;

                        return "";
                    }

                    // Letters, digits and underscore build one word, so 3.14 splits into 3, . and
                    // 14.
                    if (((c >= 'A') && (c <= 'Z'))
                        || ((c >= 'a') && (c <= 'z'))
                        || (c == '_')
                        || ((c >= '0') && (c <= '9')))
                    {
                        s.Append(c);
                        continue;
                    }
                    else
                    {
                        if (c == '\'' || c == '\"')
                        {
                            // The opening quote is not kept in the token; it only switches the
                            // loop into string mode.
                            startQuote = c;
                            continue;
                        }
                        else
                        {
                            // Any other character ends a word in progress and stays for the next
                            // call. With nothing collected, it becomes a token of one character,
                            // so == gives two = tokens.
                            if (s.Length != 0)
                            {
                                // put back
                                --pos;
                                break;
                            }

                            if (commentChar != (char)0 && c == commentChar)
                            {
                                // eat rest of line and start again
                                EatLine(s);
                                // The comment text that EatLine appended is thrown away, and
                                // scanning resumes at the linefeed.
                                s.Remove(0, s.Length);
                                if (pos == text.Length)
                                    break;
                                continue;
                            }

                            s.Append(c);

                            if (s.Length == 1 && s[0] == '/' &&
                                pos != text.Length)
                            {
                                // A // comment is returned whole, without its linefeed.
                                if (text[pos] == '/')
                                {
                                    s.Append('/');
                                    ++pos;
                                    EatLine(s);
                                    break;
                                }


                                // begin comment
                                if (text[pos] == '*')
                                {
                                    s.Append('*');
                                    ++pos;
                                    bComment = true;
                                    continue;
                                }
                            }

                            // An @ directly before a double quote opens a verbatim string. The @
                            // and the quote are dropped from the token.
                            if (s.Length == 1 && s[0] == '@' && pos != text.Length
                                && text[pos] == '\"')
                            {
                                bVerbatim = true;
                                ++pos;
                                s.Remove(0, s.Length);
                                continue;
                            }
                            break;
                        }
                    }
                }
            }

            // Only an empty read that never opened a string reports the end of text. An empty
            // quoted or verbatim string comes back as an empty string.
            if (s.Length == 0 && startQuote == (char)0 && !bVerbatim)
                return EndOfFileToken;

            return s.ToString();
        }

        public string PeekToken()
        {
            // GetToken changes only pos and line, so restoring those two undoes the read.
            int oldLine = line;
            int oldPos = pos;

            string token = GetToken();
            pos = oldPos;
            line = oldLine;
            return token;
        }

        /// <summary>
        /// Skips tokens up to the end of the current argument, counting nested parentheses. A comma
        /// at depth zero is consumed and sets bAddComma to false. An unmatched ) is left in place
        /// and sets bAddComma to true. End of text returns false. For a(b,c), d the comma inside
        /// the parentheses is skipped, and the call stops after the comma that follows the ).
        /// </summary>
        public bool SkipTillNextParameter(ref bool bAddComma)
        {
            string token;
            int nestingLevel = 0;
            int p;
            int oldLine;

            while (true)
            {
                // Position and line are saved before each read so that a closing ) can be pushed
                // back for the caller.
                oldLine = line;
                p = pos;
                token = GetToken();
                if (token == EndOfFileToken)
                    return false;

                if (token == "(")
                    nestingLevel++;
                else if (token == ")")
                {
                    if (nestingLevel == 0)
                    {
                        bAddComma = true;
                        pos = p;
                        line = oldLine;
                        return true;
                    }
                    nestingLevel--;
                }
                else if (token == "," && nestingLevel == 0)
                    break;
            }

            bAddComma = false;
            return true;
        }
    }
}
