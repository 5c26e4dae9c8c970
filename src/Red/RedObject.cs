/*
 * Parses an indented text format of "name: value" lines into a tree of dynamic objects whose
 * members are read and set through a dictionary. The stream constructor walks the lines once,
 * keeping a cursor object and measuring each line's depth in four-character steps. A deeper line
 * opens a child under the cursor's last member, a line at the same depth adds to the cursor, and a
 * shallower line climbs back through parent links. Lines with a leading dash become elements of a
 * list stored under the parent's last member. Values stay strings, except "[]", which becomes an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Text.RegularExpressions;

namespace Red
{
    public class RedObject : DynamicObject
    {
        /// <summary>
        /// Holds every dynamic member; values are strings, child RedObjects or lists of child
        /// RedObjects.
        /// </summary>
        private Dictionary<string, object> dictionary = new Dictionary<string, object>();
        /// <summary>
        /// Parent, depth, array flag and last member name are used only while the constructor
        /// builds the tree.
        /// </summary>
        private RedObject _Parent;
        /// <summary>
        /// Depth in four-character steps; the root is 0.
        /// </summary>
        private int _Indent;
        /// <summary>
        /// When set, a following dash line at the same depth is added to the parent's list rather
        /// than nested under this object.
        /// </summary>
        private bool _IsInArray; // Is the parent an array?
        /// <summary>
        /// Name of the member most recently written to this object; a deeper line attaches its new
        /// child under this name, replacing the value stored there.
        /// </summary>
        private string _LastMember;

        public int Count
        {
            get
            {
                return dictionary.Count;
            }
        }

        // If you try to set a value of a property that is not defined in the class, this method is called.
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // In this case, we simply store the value in a Dictionary object.
            dictionary[binder.Name] = value;
            return true;
        }

        // If you try to get a value of a property that is not defined in the class, this method is called
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // If the property name is found in a dictionary, return the value from TryGetMember.
            if (dictionary.TryGetValue(binder.Name, out result))
            {
                return true;
            }

            // Return false if key name not found in the dictionary.
            return false;
        }


        /// <summary>
        /// Lists the parsed member names, including renamed ones such as object_.
        /// </summary>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return dictionary.Keys;
        }

        /// <summary>
        /// Used for child objects; the constructor sets their parent, depth and array flag right
        /// after creating them.
        /// </summary>
        private RedObject()
        {
        }

        /// <summary>
        /// Reads the stream line by line to its end; a line that fits neither pattern is thrown as
        /// the exception message.
        /// </summary>
        public RedObject(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            int i = 0;
            string currentLine = sr.ReadLine();
            this._Parent = null;
            this._Indent = 0;
            this._IsInArray = false;
            // The cursor: the object whose depth each new line is compared with.
            RedObject curObj = this;
            while (currentLine != null)
            {
                Match m = reg.Match(currentLine);
                if (!m.Success)
                {
                    m = reg2.Match(currentLine);
                    if (!m.Success)
                    {
                        throw new Exception(currentLine);
                    }
                }

                // Depth counts the leading whitespace, any dashes and the whitespace after them,
                // rounded up to four-character steps: "    - a: 1" has a six-character prefix, so
                // 6/4 rounds up to depth 2, while "- a: 1" and "  b: 2" both have depth 1.
                int spaces = (int)Math.Ceiling(m.Groups["spaces"].Value.Length / (double)4);
                string member = m.Groups["name"].Value;
                // object and operator are C# keywords, so they are stored as object_ and
                // operator_.
                if (member == "object" || member == "operator")
                {
                    member += '_';
                }
                string value = m.Groups["value"].Value.Trim();
                // A dash before the name marks the line as the start of a new list element.
                bool ArrayMember = !string.IsNullOrEmpty(m.Groups["min"].Value);

                // A bracketed value left open is continued by the following lines, each trimmed
                // and joined with one space, until a line ends with ].
                if (value.StartsWith("[") && !value.EndsWith("]"))
                {
                    i++;
                    currentLine = sr.ReadLine();
                    value += " " + currentLine.Trim();
                    while (!currentLine.TrimEnd().EndsWith("]"))
                    {
                        i++;
                        currentLine = sr.ReadLine();
                        value += " " + currentLine.Trim();
                    }
                }
                // A quoted value that does not close on its line is joined the same way until a
                // line ends with a double quote; the quotes stay in the value.
                if (value.StartsWith("\"") && !value.EndsWith("\""))
                {
                    i++;
                    currentLine = sr.ReadLine();
                    value += " " + currentLine.Trim();
                    while (!currentLine.TrimEnd().EndsWith("\""))
                    {
                        i++;
                        currentLine = sr.ReadLine();
                        value += " " + currentLine.Trim();
                    }
                }

                int indent = curObj._Indent;
                // Deeper line: a new child object is created one level below the cursor.
                if (spaces > indent)
                {
                    RedObject newObj = new RedObject();
                    newObj._Parent = curObj;
                    newObj._Indent = spaces;
                    newObj._IsInArray = false;
 
 
                    // The cursor's last member is replaced by a new list whose first element is
                    // the child. Example: after "items:" at depth 0, "- a: 1" has depth 1, so
                    // items becomes a list holding an object with a = "1", and "  b: 2" then adds
                    // b to that object.
                    if (ArrayMember)
                    {
                        newObj._IsInArray = true;
                        List<object> items = new List<object>();
                        curObj.dictionary[curObj._LastMember] = items;
                        items.Add(newObj);

                        // Names beginning with * or & are not stored, but the element is still
                        // added and becomes the cursor.
                        if (!member.StartsWith("*") && !member.StartsWith("&"))
                        {
                            newObj.dictionary[member] = value;
                            newObj._LastMember = member;
                        }
                        curObj = newObj;
                    }
                    else
                    {
                        // Here such names leave the cursor unchanged, and the new child is not
                        // attached.
                        if (!member.StartsWith("*") && !member.StartsWith("&"))
                        {
                            // The child replaces the cursor's last member value, for example the
                            // empty string stored for a "name:" line with nothing after the colon.
                            curObj.dictionary[curObj._LastMember] = newObj;
                            if (value == "[]")
                            {
                                newObj.dictionary[member] = new List<object>();
                            }
                            else
                            {
                                newObj.dictionary[member] = value;
                            }
                            curObj = newObj;
                            curObj._LastMember = member;
                        }
                    }
                }
                else if (spaces == indent)
                {
                    // Same depth with no dash: another member of the cursor object.
                    if (!ArrayMember)
                    {
                        if (value == "[]")
                        {
                            curObj.dictionary[member] = new List<object>();
                        }
                        else
                        {
                            curObj.dictionary[member] = value;
                        }
                        curObj._LastMember = member;
                    }
                    else
                    {
                       // Same depth with a dash: a sibling list element. Continuing the example,
                       // "- a: 3" at depth 1 while the cursor is the first element goes up to the
                       // root, so the new object joins the same items list.
                       RedObject parentObj = curObj;
                       if(curObj._IsInArray)
                       {
                           parentObj = curObj._Parent;
                       }
                       RedObject newObj = new RedObject();
                       newObj._Parent = parentObj;
                       newObj._Indent = spaces;
                       newObj._IsInArray = true;
                       // The parent's last member must already hold a list here; any other value
                       // makes the cast throw.
                       object o = parentObj.dictionary[parentObj._LastMember];
                       ((List<object>)o).Add(newObj);

                        if (value == "[]")
                        {
                            newObj.dictionary[member] = new List<object>();
                        }
                        else
                        {
                            newObj.dictionary[member] = value;
                        }
                        curObj = newObj;
                        curObj._LastMember = member;
                    }
                }
                else if (spaces < indent)
                {
                    // Shallower line: climb one parent per step of depth difference, so going from
                    // depth 3 to depth 1 takes two steps; this matches the tree only when each
                    // child is exactly one step deeper than its parent.
                    for (int backtrace = spaces; backtrace < indent; backtrace++)
                    {
                        curObj = curObj._Parent;
                    }

                    if (ArrayMember)
                    {
                        RedObject newObj = new RedObject();
                        newObj._Indent = spaces;
                        newObj._IsInArray = true;
                        RedObject parentObj = curObj;
                        // If the object reached is itself a list element at this depth, the new
                        // element is its sibling and goes into the parent's list.
                        if (curObj._IsInArray && curObj._Indent == spaces)
                        {
                            parentObj = curObj._Parent;
                        }
                        newObj._Parent = parentObj;



                        object o = parentObj.dictionary[parentObj._LastMember];


                        // If the last member does not hold a list yet, a new list replaces its
                        // value.
                        List<object> items = o as List<object>;
                        if (items != null)
                        {
                            items.Add(newObj);
                        }
                        else
                        {
                            items = new List<object>();
                            parentObj.dictionary[parentObj._LastMember] = items;
                            items.Add(newObj);
                        }

                        if (!member.StartsWith("*") && !member.StartsWith("&"))
                        {
                            if (value == "[]")
                            {
                                newObj.dictionary[member] = new List<object>();
                            }
                            else
                            {
                                newObj.dictionary[member] = value;
                            }
                            newObj._LastMember = member;
                        }

                        curObj = newObj;
                    }
                    else
                    {
                        // Without a dash the line is a further member of the object reached by
                        // climbing.
                        if (!member.StartsWith("*") && !member.StartsWith("&"))
                        {
                            if (value == "[]")
                            {
                                curObj.dictionary[member] = new List<object>();
                            }
                            else
                            {
                                curObj.dictionary[member] = value;
                            }
                            curObj._LastMember = member;
                        }
                    }
                }


                i++;
                currentLine = sr.ReadLine();
            }            
        }

        /// <summary>
        /// reg splits a line at its first colon into name and value; reg2 takes lines without a
        /// colon, whose whole text after the indent becomes the name, leaving the value empty.
        /// </summary>
        public static Regex reg = new Regex(@"(?<spaces>\s*(?<min>-*)\s*)(?<name>[^:]+):\s*(?<value>.*)", RegexOptions.Compiled);
        public static Regex reg2 = new Regex(@"(?<spaces>\s*(?<min>-*)\s*)(?<name>.*)", RegexOptions.Compiled);
    }
}
