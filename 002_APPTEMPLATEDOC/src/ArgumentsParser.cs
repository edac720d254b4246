/*
 * Keeps one shared list of command-line flag and value pairs and answers lookups against it. load
 * scans the tokens for known flags and pairs each flag with the token after it, or with an empty
 * string when the flag is the last token. isArg, arg and args then search that list in order.
 */
using System;
using System.Collections.Generic;

public class PArgumentsSingleton
{
    private static PArgumentsSingleton instance;
    public List<PArgumentsStruct> _args = new List<PArgumentsStruct>();

    private PArgumentsSingleton() { }

    public static PArgumentsSingleton Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PArgumentsSingleton();
            }
            return instance;
        }
    }

    /// <summary>
    /// Example: validTypes --in and --help with tokens [--in, a.doc, --help] give (--in, a.doc) and
    /// (--help, ""). A value token is also checked as a flag, so [--out, --in] records --out with
    /// value --in and --in with "". Each call appends to what earlier calls stored.
    /// </summary>
    public void load(List<String> validTypes, List<String> inCmds)
    {
        for (int i = 0; i < inCmds.Count; i++)
        {
            for (int j = 0; j < validTypes.Count; j++)
            {
                if (inCmds[i] == validTypes[j])
                {
                    PArgumentsStruct s;
                    s.cmd = validTypes[j];
                    if (i + 1 < inCmds.Count)
                    {
                        s.arg = inCmds[i + 1];
                    }
                    else
                    {
                        s.arg = "";
                    }
                    _args.Add(s);
                }


            }
        }
    }

    public bool isArg(string name)
    {
        for (int i = 0; i < _args.Count; i++)
        {
            if (_args[i].cmd == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first value stored for a flag, so a repeated flag yields its first occurrence.
    /// An absent flag gives an empty string, the same as a flag with no following token.
    /// </summary>
    public string arg(string type)
    {
        for (int i = 0; i < _args.Count; i++)
        {
            if (_args[i].cmd == type)
            {
                return _args[i].arg;
            }
        }
        return "";
    }

    /// <summary>
    /// Returns every value of a repeated flag in command-line order, or an empty list when the flag
    /// is absent.
    /// </summary>
    public List<String> args(string type)
    {
        List<String> values = new List<string>();
        for (int i = 0; i < _args.Count; i++)
        {
            if (_args[i].cmd == type)
            {
                values.Add(_args[i].arg);
            }
        }
        return values;
    }
}

public struct PArgumentsStruct
{
    public string cmd;
    public string arg;

}
