using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// Represents a collection of sieve rows
    /// </summary>
    public class SieveCollection : IDictionary<decimal, SieveRow>
    {
        /// <summary>
        /// Load sieve from daatTable
        /// </summary>
        public static SieveCollection LoadFromDataTable(DataTable table)
        {
            // Columns are read by position: 0 diameter, 1 carats, 2 hex color, 3 description, 4
            // price. This is the order GetDataTable writes, so its tables load back. Every cell
            // must already hold a decimal or a string; a DBNull or an int fails the cast and
            // surfaces as the wrapped exception below.
            SieveCollection sieve = new SieveCollection();

            if (table != null)
            {
                try
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        decimal key = (decimal)table.Rows[i].ItemArray[0];
                        // A diameter already present is overwritten field by field, so with
                        // duplicate keys the last table row wins.
                        if (!sieve.Keys.Contains(key))
                        {
                            sieve.Add(key, new SieveRow());
                        }
                        sieve[key].Diameter = key;
                        sieve[key].Carats = (decimal)table.Rows[i].ItemArray[1];
                        sieve[key].Description = (string)table.Rows[i].ItemArray[3];
                        sieve[key].HexColor = (string)table.Rows[i].ItemArray[2];
                        sieve[key].Price = (decimal)table.Rows[i].ItemArray[4];
                    }
                    return sieve;
                }
                catch (Exception ex)
                {
                    throw new Exception("LoadFromDataTabe(): " + ex.Message, ex);
                }
            }
            else
            {
                // A null table is rejected outside the try block, so the caller gets a plain
                // ArgumentNullException, not the wrapped one.
                throw new ArgumentNullException("table");
            }
        }

        public DataTable GetDataTable()
        {
            // LoadFromDataTable reads these columns by index, so reordering or inserting a column
            // breaks the round trip. Rows follow dictionary enumeration order and include the
            // [basecolor] entry stored under key -1 when present.
            DataTable table = new DataTable("Sieve");

            DataColumn diameter = new DataColumn("Diameter");
            diameter.DataType = typeof(decimal);

            DataColumn weight = new DataColumn("Carats");
            weight.DataType = typeof(decimal);

            DataColumn hexColor = new DataColumn("HexColor");
            hexColor.DataType = typeof(string);

            DataColumn description = new DataColumn("Description");
            description.DataType = typeof(string);

            DataColumn price = new DataColumn("Price/Kt");
            price.DataType = typeof(decimal);

            table.Columns.Add(diameter);
            table.Columns.Add(weight);
            table.Columns.Add(hexColor);
            table.Columns.Add(description);
            table.Columns.Add(price);

            foreach (SieveRow row in Values)
            {
                DataRow dataRow = table.NewRow();
                dataRow[0] = row.Diameter;
                dataRow[1] = row.Carats;
                dataRow[2] = row.HexColor;
                dataRow[3] = row.Description;
                dataRow[4] = row.Price;
                table.Rows.Add(dataRow);
            }
            return table;
        }

        private Dictionary<decimal, SieveRow> _Items = new Dictionary<decimal, SieveRow>();
            
        /// <summary>
        /// Going through the IDictionary view makes the members Dictionary implements explicitly
        /// reachable from the same field: the KeyValuePair overloads of Add, Contains and Remove,
        /// and CopyTo.
        /// </summary>
        private IDictionary<decimal, SieveRow> _IItems
        {
            get
            {
                return _Items;
            }
        }

        #region IDictionary Members
        /// <summary>
        /// Gets or sets the sieve row for the specified diameter
        /// </summary>
        public SieveRow this[decimal key]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown diameter; the setter adds or
                // replaces.
                return _IItems[key];
            }
            set
            {
                _IItems[key] = value;
            }
        }

        /// <summary>
        /// Represents a collection of diameters as written on the column diameter of the sieve file
        /// </summary>
        public ICollection<decimal> Keys
        {
            get
            {
                return _IItems.Keys;
            }
        }

        /// <summary>
        /// Represents a collection of sieverows
        /// </summary>
        public ICollection<SieveRow> Values
        {
            get
            {
                return _IItems.Values;
            }
        }
        #endregion


        #region ICollection Members
        /// <summary>
        /// Represents the number of elements in the collection
        /// </summary>
        public int Count
        {
            get
            {
                return _Items.Count;
            }
        }

        /// <summary>
        /// Wether the collection is readonly
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region ICollection Functions
        /// <summary>
        /// Adds specified element to the collection
        /// </summary>
        public void Add(decimal key, SieveRow value)
        {
            _IItems.Add(key, value);
        }

        /// <summary>
        /// Adds sieveLine to collection
        /// </summary>
        public void Add(string sieveLine)
        {
            try
            {
                if (!string.IsNullOrEmpty(sieveLine))
                {
                    // The expected layout is diameter;carats;description;color[;price], each field
                    // optionally in double quotes. With fewer than four fields values[3] throws,
                    // and the exception is rethrown below with an "Add(): " prefix. Price is read
                    // only when there are exactly five fields and is 0 otherwise.
                    string[] values = sieveLine.Split(';');
                    string diameter = values[0].Trim("\"".ToCharArray());
                    string carats = values[1].Trim("\"".ToCharArray());
                    string hexColor = values[3].Trim("\"".ToCharArray());
                    string price = "0";
                    if (values.Length == 5)
                        price = values[4].Trim('"');
                    // The [basecolor] line carries its color in the second field. It is stored
                    // under key -1 with zero carats, so it cannot collide with a real diameter.
                    if (diameter.Equals("[basecolor]"))
                    {
                        diameter = "-1";
                        hexColor = values[1].Trim("\"".ToCharArray());
                        carats = "0";
                    }
                    // en-US with NumberStyles.Float means '.' as the decimal separator, an
                    // optional exponent and no thousands separators, whatever the machine culture.
                    // A line whose values fail to parse, such as a header, is skipped without
                    // error.
                    if (decimal.TryParse(diameter, NumberStyles.Float, new CultureInfo("en-us"), out decimal diam) &&
                        decimal.TryParse(carats, NumberStyles.Float, new CultureInfo("en-us"), out decimal carat) &&
                        int.TryParse(hexColor, out int intColor) &&
                        decimal.TryParse(price, NumberStyles.Float, new CultureInfo("en-us"), out decimal prc))
                    {
                        // Math.Round uses banker's rounding: a diameter of 1.245 becomes 1.24 and
                        // 1.255 becomes 1.26. Two lines equal after rounding share one entry, and
                        // the later one wins.
                        diam = Math.Round(diam, 2);
                        carat = Math.Round(carat, 3);
                        prc = Math.Round(prc, 2);

                        SieveRow row = new SieveRow()
                        {
                            Carats = carat,
                            Diameter = diam,
                            Description = values[2].Trim("\"".ToCharArray()),
                            HexColor = string.Format("{0:X}", intColor),
                            Price = prc
                        };
                        // The file holds the signed ARGB integer written by SaveSieveFile. Eight
                        // hex digits mean alpha is at least 0x10 (-16777216 formats as FF000000),
                        // and the alpha byte is dropped to leave RRGGBB. Shorter strings, such as
                        // FF for 255, are kept as formatted.
                        if (!string.IsNullOrEmpty(row.HexColor) && row.HexColor.Length == 8)
                            row.HexColor = row.HexColor.Substring(2, 6);
                        // Any earlier entry for the same diameter is replaced.
                        if (!_Items.ContainsKey(diam))
                            _Items.Add(diam, new SieveRow());
                        _Items[diam] = row;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Add(): " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Clears the whole collection
        /// </summary>
        public void Clear()
        {
            _IItems.Clear();
        }

        /// <summary>
        /// Wether the collection contains the specified element
        /// </summary>
        public bool Contains(KeyValuePair<decimal, SieveRow> item)
        {
            return _IItems.Contains(item);
        }

        /// <summary>
        /// Wether the collection contains the specified key
        /// </summary>
        public bool ContainsKey(decimal key)
        {
            return _IItems.ContainsKey(key);
        }

        /// <summary>
        /// Copies this collection to the specified array
        /// </summary>
        public void CopyTo(KeyValuePair<decimal, SieveRow>[] array, int arrayIndex)
        {
            _IItems.CopyTo(array, arrayIndex);
        }
        #endregion

        #region IEnumerable Functions

        /// <summary>
        /// Returns collections enumerator
        /// </summary>
        public IEnumerator<KeyValuePair<decimal, SieveRow>> GetEnumerator()
        {
            return _IItems.GetEnumerator();
        }
        #endregion

        #region ICollection Functions
        /// <summary>
        /// Removes an element from the collection
        /// </summary>
        public bool Remove(decimal key)
        {
            return _IItems.Remove(key);
        }

        /// <summary>
        /// Removes an element from the collection
        /// </summary>
        public bool Remove(KeyValuePair<decimal, SieveRow> item)
        {
            return _IItems.Remove(item);
        }
        #endregion

        /// <summary>
        /// Returns the corresponding row for given diameter
        /// </summary>
        public SieveRow Sieve(decimal diameter)
        {
            // Without an exact key, the row used is the largest key lower than the diameter by
            // more than 0.0001: with keys 1.00, 1.10 and 1.20, a diameter of 1.15 gives the 1.10
            // row. The -1 [basecolor] key is a candidate too, so a diameter below every real size
            // resolves to it when loaded. With no lower key, Max throws InvalidOperationException.
            if (ContainsKey(diameter))
            {
                return this[diameter];
            }
            decimal value = Keys.Where(k => k + 0.0001M < diameter).Max();
            return this[value];
        }

        /// <summary>
        /// Gets value for an existing key in the collection
        /// </summary>
        public bool TryGetValue(decimal key, out SieveRow value)
        {
            return _IItems.TryGetValue(key, out value);
        }

        #region IEnumerable Private Functions
        /// <summary>
        /// Returns collections enumerator
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _IItems.GetEnumerator();
        }
        #endregion

        #region ICollection Private Functions
        /// <summary>
        /// Adds specified element to the collection
        /// </summary>
        void ICollection<KeyValuePair<decimal, SieveRow>>.Add(KeyValuePair<decimal, SieveRow> item)
        {
            _IItems.Add(item);
        }
        #endregion
    }

    /// <summary>
    /// A Sieverow represents the selected diameter to use for stone setting
    /// </summary>
    public class SieveRow
    {
        /// <summary>
        /// Add(string) fills this with uppercase hex digits and no '#' prefix, RRGGBB when an alpha
        /// byte was stripped.
        /// </summary>
        public string HexColor { get; set; }

        /// <summary>
        /// Represents the Diameter in mm
        /// </summary>
        public decimal Diameter { get; set; }

        /// <summary>
        /// Represents the weight
        /// </summary>
        public decimal Carats { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Represents the price
        /// </summary>
        public decimal Price { get; set; }
    }
}
