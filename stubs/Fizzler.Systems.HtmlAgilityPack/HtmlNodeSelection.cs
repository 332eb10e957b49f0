// Stand-in for the Fizzler.Systems.HtmlAgilityPack package, which NuGet does not serve here.
// It holds only the two members that the capture window calls, and reads the CSS selector
// syntax that site selectors use: type and *, #id, .class, attribute tests, the four
// combinators, groups, and :first-child, :last-child, :nth-child(n).
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace Fizzler.Systems.HtmlAgilityPack
{
    public static class HtmlNodeSelection
    {
        /// <summary>
        /// The first element below the node that matches the selector, or null when none does.
        /// </summary>
        public static HtmlNode QuerySelector(this HtmlNode node, string selector)
        {
            return node.QuerySelectorAll(selector).FirstOrDefault();
        }

        /// <summary>
        /// The elements below the node that match the selector, in document order, each once.
        /// </summary>
        public static IEnumerable<HtmlNode> QuerySelectorAll(this HtmlNode node, string selector)
        {
            List<Complex> group = new Parser(selector).ParseGroup();
            return node.Descendants().Where(n => n.NodeType == HtmlNodeType.Element && group.Any(s => s.Matches(n, s.Parts.Count - 1)));
        }

        /// <summary>
        /// One element's tests, such as div.article[lang].
        /// </summary>
        private class Compound
        {
            public char Combinator = ' ';
            public List<Func<HtmlNode, bool>> Tests = new List<Func<HtmlNode, bool>>();
        }

        /// <summary>
        /// Compounds joined by combinators; each compound holds the combinator to its left.
        /// </summary>
        private class Complex
        {
            public List<Compound> Parts = new List<Compound>();

            public bool Matches(HtmlNode node, int index)
            {
                if (!Parts[index].Tests.All(t => t(node)))
                    return false;
                if (index == 0)
                    return true;
                switch (Parts[index].Combinator)
                {
                    case '>':
                        HtmlNode parent = ParentElement(node);
                        return parent != null && Matches(parent, index - 1);
                    case '+':
                        HtmlNode previous = PreviousSiblings(node).FirstOrDefault();
                        return previous != null && Matches(previous, index - 1);
                    case '~':
                        return PreviousSiblings(node).Any(s => Matches(s, index - 1));
                    default:
                        for (HtmlNode a = ParentElement(node); a != null; a = ParentElement(a))
                        {
                            if (Matches(a, index - 1))
                                return true;
                        }
                        return false;
                }
            }
        }

        private static HtmlNode ParentElement(HtmlNode node)
        {
            HtmlNode parent = node.ParentNode;
            return parent != null && parent.NodeType == HtmlNodeType.Element ? parent : null;
        }

        private static IEnumerable<HtmlNode> PreviousSiblings(HtmlNode node)
        {
            for (HtmlNode s = node.PreviousSibling; s != null; s = s.PreviousSibling)
            {
                if (s.NodeType == HtmlNodeType.Element)
                    yield return s;
            }
        }

        private static int ElementIndex(HtmlNode node)
        {
            return PreviousSiblings(node).Count() + 1;
        }

        private static bool IsLastChild(HtmlNode node)
        {
            for (HtmlNode s = node.NextSibling; s != null; s = s.NextSibling)
            {
                if (s.NodeType == HtmlNodeType.Element)
                    return false;
            }
            return true;
        }

        private static string AttributeValue(HtmlNode node, string name)
        {
            HtmlAttribute attribute = node.Attributes.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
            return attribute == null ? null : attribute.Value;
        }

        private static string[] Words(string value)
        {
            return value.Split(new[] { ' ', '\t', '\n', '\r', '\f' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private class Parser
        {
            private readonly string text;
            private int pos;

            public Parser(string selector)
            {
                text = selector ?? "";
            }

            private char Current
            {
                get { return pos < text.Length ? text[pos] : '\0'; }
            }

            private Exception Error(string what)
            {
                return new FormatException("Cannot read the selector \"" + text + "\": " + what + " at " + pos + ".");
            }

            private bool SkipSpace()
            {
                int start = pos;
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                    pos++;
                return pos > start;
            }

            public List<Complex> ParseGroup()
            {
                List<Complex> group = new List<Complex>();
                while (true)
                {
                    SkipSpace();
                    group.Add(ParseComplex());
                    if (pos >= text.Length)
                        return group;
                    pos++; // the comma that ParseComplex stopped at
                }
            }

            private Complex ParseComplex()
            {
                Complex complex = new Complex();
                char combinator = ' ';
                while (true)
                {
                    Compound compound = ParseCompound();
                    compound.Combinator = combinator;
                    complex.Parts.Add(compound);
                    bool space = SkipSpace();
                    if (pos >= text.Length || Current == ',')
                        return complex;
                    if (Current == '>' || Current == '+' || Current == '~')
                    {
                        combinator = Current;
                        pos++;
                        SkipSpace();
                    }
                    else if (space)
                        combinator = ' ';
                    else
                        throw Error("unexpected '" + Current + "'");
                }
            }

            private Compound ParseCompound()
            {
                Compound compound = new Compound();
                if (Current == '*')
                    pos++;
                else if (IsNameChar(Current))
                {
                    string tag = ReadName();
                    compound.Tests.Add(n => string.Equals(n.Name, tag, StringComparison.OrdinalIgnoreCase));
                }
                else if (Current != '#' && Current != '.' && Current != '[' && Current != ':')
                    throw Error("a selector expected");
                while (true)
                {
                    switch (Current)
                    {
                        case '#':
                            pos++;
                            string id = ReadName();
                            compound.Tests.Add(n => AttributeValue(n, "id") == id);
                            break;
                        case '.':
                            pos++;
                            string name = ReadName();
                            compound.Tests.Add(n => Words(AttributeValue(n, "class") ?? "").Contains(name));
                            break;
                        case '[':
                            pos++;
                            compound.Tests.Add(ParseAttribute());
                            break;
                        case ':':
                            pos++;
                            compound.Tests.Add(ParsePseudo());
                            break;
                        default:
                            return compound;
                    }
                }
            }

            private Func<HtmlNode, bool> ParseAttribute()
            {
                SkipSpace();
                string name = ReadName();
                SkipSpace();
                if (Current == ']')
                {
                    pos++;
                    return n => AttributeValue(n, name) != null;
                }
                string op = Current == '=' ? "=" : text.Substring(pos, Math.Min(2, text.Length - pos));
                // Only =, ~=, ^=, $= and *= are read here; Fizzler also reads the [attr|=value]
                // dash match, which this stub rejects with a FormatException.
                if (op != "=" && op != "~=" && op != "^=" && op != "$=" && op != "*=")
                    throw Error("an attribute operator expected");
                pos += op.Length;
                SkipSpace();
                string value;
                if (Current == '\'' || Current == '"')
                {
                    int end = text.IndexOf(Current, pos + 1);
                    if (end < 0)
                        throw Error("an unclosed string");
                    value = text.Substring(pos + 1, end - pos - 1);
                    pos = end + 1;
                }
                else
                    value = ReadName();
                SkipSpace();
                if (Current != ']')
                    throw Error("']' expected");
                pos++;
                Func<string, bool> test;
                switch (op)
                {
                    case "~=": test = v => Words(v).Contains(value); break;
                    case "^=": test = v => value != "" && v.StartsWith(value, StringComparison.Ordinal); break;
                    case "$=": test = v => value != "" && v.EndsWith(value, StringComparison.Ordinal); break;
                    case "*=": test = v => value != "" && v.Contains(value); break;
                    default: test = v => v == value; break;
                }
                return n =>
                {
                    string v = AttributeValue(n, name);
                    return v != null && test(v);
                };
            }

            private Func<HtmlNode, bool> ParsePseudo()
            {
                string name = ReadName().ToLowerInvariant();
                if (name == "first-child")
                    return n => !PreviousSiblings(n).Any();
                if (name == "last-child")
                    return IsLastChild;
                // Only a plain number is read inside the parentheses, so forms such as 2n+1, odd
                // or even, which Fizzler accepts, throw a FormatException in this stub.
                if (name == "nth-child" && Current == '(')
                {
                    pos++;
                    SkipSpace();
                    int start = pos;
                    while (char.IsDigit(Current))
                        pos++;
                    int index;
                    if (!int.TryParse(text.Substring(start, pos - start), out index))
                        throw Error("a number expected");
                    SkipSpace();
                    if (Current != ')')
                        throw Error("')' expected");
                    pos++;
                    return n => ElementIndex(n) == index;
                }
                // Pseudo-classes that Fizzler supports, such as :only-child, :empty and
                // :nth-last-child, end here with a FormatException.
                throw Error("the unknown pseudo-class :" + name);
            }

            private static bool IsNameChar(char c)
            {
                return char.IsLetterOrDigit(c) || c == '-' || c == '_' || c > 127;
            }

            private string ReadName()
            {
                int start = pos;
                while (IsNameChar(Current))
                    pos++;
                if (pos == start)
                    throw Error("a name expected");
                return text.Substring(start, pos - start);
            }
        }
    }
}
