using System;
using System.Collections.Generic;
using System.Linq;





/// <summary>
/// Struktura przechowuje pare klucz/wartosc przekazanego parametru programu
/// </summary>
public struct PArgumentsStruct
{
    public String cmd;   /* klucz, np. --base */
    public String arg;   /* wartosc klucza */
}




/// <summary>
/// Klasa obsluguje przekazywane parametry programu
/// </summary>
public class PArgumentsSingleton
{
    private static PArgumentsSingleton instance;                    /* pola singletonu jako statyczne zmienne prywatne */
    public List<PArgumentsStruct> _args = new List<PArgumentsStruct>();           /* lista struktur przechowujaca przekazane parametry*/

    /// Konstruktor
    private PArgumentsSingleton()
    {
               }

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
    /// Funkcja laduje parametry(klucz/wartosc) z wejsciowej tablicy parametrow
    /// </summary>
    /// <param name="validTypes">dozwolone wartosci klucza, gdy w tablicy wejsciowej znajdzie sie klucz spoza tej tablicy to nie zostanie do niej dodany</param>
    /// <param name="inCmds">tablica wejsciowa w ktorej nalezy wyszukac klucze i ich wartosci</param>
    public void load(List<string> validTypes, List<string> inCmds)
    {
        for (int i = 0; i < inCmds.Count; i++)
        {
            for (int j = 0; j < validTypes.Count; j++)
            {
                if (inCmds[i] == validTypes[j])
                {
                    PArgumentsStruct s = new PArgumentsStruct();
                    s.cmd = validTypes[j];

                    if (i + 1 < inCmds.Count) s.arg = inCmds[i + 1];
                    else s.arg = "";

                    _args.Add(s);
                }
                else
                {
                    // notvalid cmd type
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Funkcja sprawdza czy odebrany parametr zostal podany
    /// </summary>
    /// <param name="name">nazwa parametru ktory chcemy sprawdzic</param>
    /// <returns></returns>
    public Boolean isArg(String name)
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
    /// Funkcja zwraca wartosc parametru
    /// </summary>
    /// <param name="type">nazwa parametru dla ktorego chcemy poznac wartosc</param>
    /// <returns></returns>
    public String arg(String type)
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
    /// Funkcja zwraca wszystkie wartosci podane dla parametru
    /// </summary>
    /// <param name="type">nazwa parametru dla ktorego chcemy poznac wartosci</param>
    /// <returns></returns>
    public List<String> args(String type)
    {
        List<String> values = new List<String>();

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
