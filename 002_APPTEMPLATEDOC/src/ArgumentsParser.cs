using System;
using System.Collections.Generic;

/// <summary>
/// One shared parser, created on first use. load appends, so calling it twice keeps the earlier
/// entries.
/// </summary>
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

    public void load(List<String> validTypes, List<String> inCmds)
    {
        List<String> _parts = new List<String>(inCmds);

        for (int i = 0; i < _parts.Count; i++)
        {
            for (int j = 0; j < validTypes.Count; j++)
            {
                // Switch names match exactly and case-sensitively.
                if (_parts[i] == validTypes[j])
                {
                    PArgumentsStruct inPartitions;
                    inPartitions.cmd = validTypes[j];
                    // The value is always the next token, even another switch: "--in --out x"
                    // gives --in the value "--out". A switch in last position gets "".
                    if ((i + 1) < _parts.Count)
                    {
                        inPartitions.arg = _parts[(i + 1)];
                    }
                    else
                    {
                        inPartitions.arg = "";
                    }
                    // Repeated switches are all kept in order. arg returns the first, args returns
                    // every one.
                    _args.Add(inPartitions);
                }


            }
        }
    }

    /// <summary>
    /// True even when the switch has no value, so "--help" alone works.
    /// </summary>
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

    public List<String> args(string type)
    {
        List<String> rt = new List<string>();
        for (int i = 0; i < _args.Count; i++)
        {
            if (_args[i].cmd == type)
            {
                rt.Add(_args[i].arg);
            }
        }
        return rt;
    }
}

public struct PArgumentsStruct
{
    public string cmd;
    public string arg;

}
