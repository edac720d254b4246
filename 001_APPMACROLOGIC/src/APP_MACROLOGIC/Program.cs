/*
 * Exports stock data for one base name from an ODBC stored procedure to a tab-indented XML file.
 * Main parses the command line through PArgumentsSingleton and passes the base name and
 * credentials to getBase. getBase turns each result row into a macrologic_item held in a
 * macrologic_category, and saveBase writes that list out. With --help, or with no recognized
 * option, only the usage text is printed. Any exception from either step is caught in Main and
 * printed in place of "Done".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Odbc;
using System.Xml;

namespace APP_MACROLOGIC
{
    class Program
    {
        static void Main(string[] args)
        {
            // Keys the parser recognizes; any other token is picked up only as the value that
            // follows one of these keys.
            List<string> pt=new List<string>();
            List<string> inCmds = new List<string>();


            pt.Add("--base");
            pt.Add("--out");
            pt.Add("--help");
            pt.Add("--user");
            pt.Add("--psw");



            
            foreach (string str in args)
            {
                inCmds.Add(str);
            }

            // load must run before the isArg/arg calls below. Each recognized key takes the next
            // token as its value, even if that token is another key, and a key in last position
            // gets "". Tokens that are not keys are skipped, so running with only "--foo" falls
            // through to the usage text.
            PArgumentsSingleton.Instance.load(pt, inCmds);

            try
            {
                // Example: "--base X --out f.xml" yields two entries and no --help, so the export
                // runs. An empty command line yields zero entries and prints usage.
                if (!PArgumentsSingleton.Instance.isArg("--help") && PArgumentsSingleton.Instance._args.Count!=0)
                {
                    String baseName="";
                    String baseOut="";
                    // These defaults stand unless --user or --psw is given.
                    String baseUser="emag";
                    String basePSW = "YOUR_PASSWORD";


                    // arg returns "" for an absent key. A missing --base therefore reaches the
                    // procedure as an empty name, and a missing --out reaches XmlWriter.Create as
                    // an empty path.
                    baseName = PArgumentsSingleton.Instance.arg("--base");
                    baseOut = PArgumentsSingleton.Instance.arg("--out");
                    if (PArgumentsSingleton.Instance.isArg("--user")) baseUser = PArgumentsSingleton.Instance.arg("--user");
                    if (PArgumentsSingleton.Instance.isArg("--psw")) basePSW = PArgumentsSingleton.Instance.arg("--psw");




                    // Reading finishes and the connection is closed before saveBase runs, so a
                    // failed query leaves no output file written.
                    List<macrologic_category> macroCategories = getBase(baseName, baseUser, basePSW);
                    saveBase(macroCategories, baseOut);
                    Console.WriteLine("Done");
                }else{

                    Console.WriteLine("APP_MACROLOGIC.exe --base ZALVERIX-CA --out zalverix_ca.xml");
                    Console.WriteLine("APP_MACROLOGIC.exe --base ZALVERIX-CA --out zalverix_ca.xml --user 111 --psw 111");
                    Console.WriteLine("");
                    Console.WriteLine(" --base ZALVERIX-06, ZALVERIX-CA");
                    Console.WriteLine(" --out path to out file");
                    Console.WriteLine(" --user user");
                    Console.WriteLine(" --psw password");
                    Console.WriteLine(" --help");
                }
            }catch(Exception E){

                Console.WriteLine(E.ToString());
            }
        }

        /// <summary>
        /// Runs the stored procedure with n as its only argument and builds the category list from
        /// the rows. The credentials are placed directly into the connection string.
        /// </summary>
        static List<macrologic_category> getBase(String n,String user,String psw)
        {

            // ODBC binds ? markers by position, so the one parameter added below fills this marker
            // whatever its name.
            String comm ="{call stany_zalverix@teltelin(?)}";
            OdbcConnection con = new OdbcConnection("DSN=magfakt;SCARD=0;UID="+user+";PWD="+psw+";AS=1;PTH=;ASNAME=emag;ASGROUP=firma;ASADDRESS=192.168.4.75;ASPORT=5580;ASCERTUSE=0;ASCERTPTH=;");
            OdbcCommand cmd = new OdbcCommand(comm, con);
            cmd.Parameters.AddWithValue("@n", n);
            // Open sits outside the try, so if it fails the finally block is skipped and the
            // exception goes straight to Main.
            con.Open();
            OdbcDataReader reader = null;

            List<macrologic_category> mkategs = new List<macrologic_category>();

            try
            {
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    macrologic_category.macrologic_item mitem = new macrologic_category.macrologic_item();


                    String ktkategs = "";

                    // Columns are read by ordinal: 0 code, 1 stock, 2 price source, 3 average
                    // price, 4 name.
                    mitem.d_ktm = reader.GetString(0);
                    // The stock is formatted with the invariant culture so the decimal separator
                    // is always '.'. The next line keeps only the whole part, e.g. 12.75 becomes
                    // "12.75" and then "12".
                    mitem.d_inWarehouse = reader.GetDouble(1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    mitem.d_inWarehouse = mitem.d_inWarehouse.Split(".".ToCharArray()).First();
                    // ToString and double.Parse both use the current culture here, so the column-2
                    // value round-trips into pr.
                    mitem.d_price = reader.GetDouble(2).ToString();
                    double stock = double.Parse(mitem.d_inWarehouse);
                    double pr = double.Parse(mitem.d_price);
                    mitem.d_averagePrice = reader.GetDouble(3).ToString();
                    mitem.d_name = reader.GetString(4);


                    // A truncated stock of 0, e.g. 0.5 becoming "0", falls back to the average
                    // price. Otherwise the price is column 2 divided by the whole stock: 100 / 3
                    // becomes "33.33" via "0.##".
                    if(stock==0) mitem.d_price=mitem.d_averagePrice;
                    else mitem.d_price = (pr / stock).ToString("0.##");

                    // Every row gets the same group name, so the search below finds the group from
                    // the first row onward. The result holds one category, or none when the
                    // procedure returns no rows.
                    ktkategs = "BAZA";



                    bool contains = false;
                    for (Int32 i = 0; i < mkategs.Count; i++)
                    {
                        if (mkategs[i].name == ktkategs)
                        {
                            mkategs[i].addItem(mitem);
                            contains = true;
                            break; 
                        }
                    }


                    if (contains==false)
                    {
                        macrologic_category mcategory = new macrologic_category(ktkategs);
                        mcategory.addItem(mitem);
                        mkategs.Add(mcategory);
                    }
                }

            }
            finally
            {
                // always call Close when done reading.
                if (reader != null) reader.Close();
                con.Close();
            }
            // The list is empty, not null, when the reader yields no rows.
            return mkategs;
        }


        /// <summary>
        /// A named group of items. The name is fixed at construction, and the list is created there
        /// too, so addItem never sees a null list.
        /// </summary>
        public class macrologic_category{
            private String _name = "";
            private List<macrologic_item> _items=null;

            public String name
            {
                get{return _name;}
            }

            public List<macrologic_item> items
            {
                // Returns the live list, so callers that change it change the category.
                get{ return _items;}
            }

            public macrologic_category(String name){
                _name = name;
                _items = new List<macrologic_item>();
            }

            public void addItem(macrologic_item item){
                _items.Add(item);
            }


            /// <summary>
            /// A flat bag of string fields. getBase fills only d_ktm, d_name, d_inWarehouse,
            /// d_price and d_averagePrice, and saveBase writes only those; the others stay "".
            /// </summary>
            public class macrologic_item
            {
                public macrologic_item()
                {
                }

                /// <summary>
                /// Sets all 22 fields in parameter order. A caller must keep that order, because
                /// every parameter is a string and a swap will not be caught at compile time.
                /// </summary>
                public macrologic_item(string d_ktm,string d_name, string d_comment, string d_description, string d_value, string d_case, string d_power, string d_voltage, string d_current, string d_tolerance, string d_otherParameters, string d_inWarehouse, string d_price, string d_averagePrice, string d_active, string d_libraryRef, string d_footprintRef, String d_footprintRef2, String d_footprintRef3, String d_footprintRef4, String d_footprintRef5, String d_footprintRef6)
                {
                    _d_ktm = d_ktm;
                    _d_name = d_name;
                    _d_comment = d_comment;
                    _d_description = d_description;
                    _d_value = d_value;
                    _d_case = d_case;
                    _d_power = d_power;
                    _d_voltage = d_voltage;
                    _d_current = d_current;
                    _d_tolerance = d_tolerance;
                    _d_otherParameters = d_otherParameters;
                    _d_inWarehouse = d_inWarehouse;
                    _d_price = d_price;
                    _d_averagePrice = d_averagePrice;
                    _d_active = d_active;
                    _d_libraryRef = d_libraryRef;
                    _d_footprintRef = d_footprintRef;

                    _d_footprintRef2 = d_footprintRef2;
                    _d_footprintRef3 = d_footprintRef3;
                    _d_footprintRef4 = d_footprintRef4;
                    _d_footprintRef5 = d_footprintRef5;
                    _d_footprintRef6 = d_footprintRef6;
                }

                /// <summary>
                /// The "" initializers keep the properties non-null when the parameterless
                /// constructor is used.
                /// </summary>
                private String _d_ktm = "";
                private String _d_name = "";
                private String _d_comment = "";
                private String _d_description = "";
                private String _d_value = "";
                private String _d_case = "";
                private String _d_power = "";
                private String _d_voltage = "";
                private String _d_current = "";
                private String _d_tolerance = "";
                private String _d_otherParameters = "";
                private String _d_inWarehouse = "";
                private String _d_price = "";
                private String _d_averagePrice = "";
                private String _d_active = "";
                private String _d_libraryRef = "";
                private String _d_footprintRef = "";
                private String _d_footprintRef2 = "";
                private String _d_footprintRef3 = "";
                private String _d_footprintRef4 = "";
                private String _d_footprintRef5 = "";
                private String _d_footprintRef6 = "";



                public string d_ktm { get { return _d_ktm; } set { _d_ktm = value; }  }
                public string d_case { get { return _d_case; } set { _d_case = value; } }
                public string d_name { get { return _d_name; } set { _d_name = value; } }
                public string d_comment { get { return _d_comment; } set { _d_comment = value; } }
                public string d_description { get { return _d_description; } set { _d_description = value; } }
                public string d_value { get { return _d_value; } set { _d_value = value; } }
                public string d_power { get { return _d_power; } set { _d_power = value; } }
                public string d_voltage { get { return _d_voltage; } set { _d_voltage = value; } }
                public string d_current { get { return _d_current; } set { _d_current = value; } }
                public string d_tolerance { get { return _d_tolerance; } set { _d_tolerance = value; } }
                public string d_otherParameters { get { return _d_otherParameters; } set { _d_otherParameters = value; } }
                public string d_inWarehouse { get { return _d_inWarehouse; } set { _d_inWarehouse = value; } }
                public string d_price { get { return _d_price; } set { _d_price = value; } }
                public string d_averagePrice { get { return _d_averagePrice; } set { _d_averagePrice = value; } }
                public string d_active { get { return _d_active; } set { _d_active = value; } }
                public string d_libraryRef { get { return _d_libraryRef; } set { _d_libraryRef = value; } }

                public string d_footprintRef { get { return _d_footprintRef; } set { _d_footprintRef = value; } }
                public string d_footprintRef2 { get { return _d_footprintRef2; } set { _d_footprintRef2 = value; } }
                public string d_footprintRef3 { get { return _d_footprintRef3; } set { _d_footprintRef3 = value; } }
                public string d_footprintRef4 { get { return _d_footprintRef4; } set { _d_footprintRef4 = value; } }
                public string d_footprintRef5 { get { return _d_footprintRef5; } set { _d_footprintRef5 = value; } }
                public string d_footprintRef6 { get { return _d_footprintRef6; } set { _d_footprintRef6 = value; } }
            }
        }


        /// <summary>
        /// Writes the categories under one root element. Each item becomes a material element with
        /// five value children and three empty child elements.
        /// </summary>
        static void saveBase(List<macrologic_category> categories, String fileName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("\t");

            // The using block disposes the writer, which flushes the output and closes the file
            // even if a write throws.
            using (XmlWriter wt = XmlWriter.Create(fileName, settings))
            {
                wt.WriteStartDocument();

                wt.WriteStartElement("app_mat_database");



                // Declares the xsi prefix on the root. The next two calls give only the prefix
                // with a null namespace, so they depend on this declaration already being in
                // scope.
                wt.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                wt.WriteAttributeString("xsi", "noNamespaceSchemaLocation",null, "app_mat.xsd");
                wt.WriteAttributeString("xsi", "type", null, "APP_MAT_DATABASE_1");
                // The timestamp uses local time and the current culture's default format.
                wt.WriteElementString("update", DateTime.Now.ToString());
                
                foreach (macrologic_category k in categories)
                {
                    wt.WriteStartElement("d_group");
                    wt.WriteAttributeString("name", k.name);


                    foreach (macrologic_category.macrologic_item j in k.items)
                    {
                        wt.WriteStartElement("material");

                        wt.WriteElementString("d_ktm",j.d_ktm);
                        wt.WriteElementString("d_name",j.d_name);
                        wt.WriteElementString("d_inWarehouse",j.d_inWarehouse);
                        wt.WriteElementString("d_price",j.d_price);
                        wt.WriteElementString("d_averagePrice",j.d_averagePrice);


                        // With no content between start and end, WriteEndElement emits these as
                        // self-closing empty elements.
                        wt.WriteStartElement("informations");

                        wt.WriteEndElement();


                        wt.WriteStartElement("manufacturers");

                        wt.WriteEndElement();

                        wt.WriteStartElement("suppliers");

                        wt.WriteEndElement();

                        // Closes material; the next WriteEndElement after the inner loop closes
                        // d_group.
                        wt.WriteEndElement();
                    }

                    wt.WriteEndElement();
                }
                wt.WriteEndElement();
                wt.WriteEndDocument();
            }
        }
    }
}
