// SQL Server stand-in, TDS front end: column and parameter types as TDS 7.4 puts them on the wire (TYPE_INFO and
// values), written for results and read from RPC parameters and bulk-load rows.
using System;
using System.IO;
using System.Text;

namespace SqlServer
{
    /// <summary>Writes a TDS token stream (little-endian).</summary>
    public class TdsWriter : BinaryWriter
    {
        /// <summary>
        /// Every char, varchar, nchar, nvarchar, text and ntext column is announced with this one
        /// collation, whereas SQL Server sends the collation of the column or of the database.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        public TdsWriter() : base(new MemoryStream(), Encoding.Unicode) { }

        public byte[] ToArray() { Flush(); return ((MemoryStream)BaseStream).ToArray(); }

        /// <summary>B_VARCHAR: a byte of characters, then UCS-2.</summary>
        public void BVarChar(string s) { s = s ?? ""; Write((byte)s.Length); Write(Encoding.Unicode.GetBytes(s)); }

        /// <summary>US_VARCHAR: two bytes of characters, then UCS-2.</summary>
        public void UsVarChar(string s) { s = s ?? ""; Write((ushort)s.Length); Write(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token with a two-byte length in front of its body.</summary>
        public void Token(byte token, Action<TdsWriter> body)
        {
            var inner = new TdsWriter();
            body(inner);
            byte[] b = inner.ToArray();
            Write(token);
            Write((ushort)b.Length);
            Write(b);
        }

        /// <summary>TYPE_INFO of a column or parameter.</summary>
        public void TypeInfo(string typeName, int length, byte precision, byte scale, string table)
        {
            string t = Norm(typeName);
            switch (t)
            {
                case "int": Write((byte)0x26); Write((byte)4); break;
                case "bigint": Write((byte)0x26); Write((byte)8); break;
                case "smallint": Write((byte)0x26); Write((byte)2); break;
                case "tinyint": Write((byte)0x26); Write((byte)1); break;
                case "bit": Write((byte)0x68); Write((byte)1); break;
                case "uniqueidentifier": Write((byte)0x24); Write((byte)16); break;
                case "datetime": Write((byte)0x6F); Write((byte)8); break;
                case "float": Write((byte)0x6D); Write((byte)8); break;
                case "real": Write((byte)0x6D); Write((byte)4); break;
                case "money": Write((byte)0x6E); Write((byte)8); break;
                case "decimal":
                case "numeric":
                    Write((byte)(t == "decimal" ? 0x6A : 0x6C)); Write((byte)17);
                    Write(precision == 0 ? (byte)18 : precision); Write(scale); break;
                case "nvarchar": case "nchar": case "varchar": case "char":
                    bool n = t[0] == 'n', var = t.EndsWith("varchar");
                    Write((byte)(n ? (var ? 0xE7 : 0xEF) : (var ? 0xA7 : 0xAF)));
                    Write(IsMax(t, length) ? (ushort)0xFFFF : (ushort)(n ? length * 2 : length));
                    Write(Collation); break;
                case "varbinary": case "binary":
                    Write((byte)(t == "varbinary" ? 0xA5 : 0xAD));
                    Write(IsMax(t, length) ? (ushort)0xFFFF : (ushort)length); break;
                case "ntext": case "text": case "image":
                    Write((byte)(t == "ntext" ? 0x63 : t == "text" ? 0x23 : 0x22));
                    Write(t == "ntext" ? 0x7FFFFFFE : 0x7FFFFFFF);
                    if (t != "image") Write(Collation);
                    Write((byte)1); UsVarChar(table ?? ""); break;
                case "xml": Write((byte)0xF1); Write((byte)0); break;
                // Types that SQL Server accepts but this stub does not map raise error 2715 here.
                // These include date, time, datetime2, datetimeoffset, smalldatetime, smallmoney
                // and sql_variant.
                default: throw new SqlServerError(2715, "Column, parameter, or variable: cannot find data type " + typeName + ".");
            }
        }

        /// <summary>A value in the form its TYPE_INFO announced (ROW and RETURNVALUE). The client reads the fixed-length
        /// types of a column not marked nullable without a length byte.</summary>
        public void Value(string typeName, int length, byte scale, object v, bool nullable = true)
        {
            bool isNull = v == null || v is DBNull;
            string t = Norm(typeName);
            if (t == "nvarchar" || t == "nchar" || t == "varchar" || t == "char" || t == "varbinary" || t == "binary" || t == "xml")
            {
                byte[] data = isNull ? null : v is byte[] b ? b
                    : TextEncoding(t).GetBytes(v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                if (IsMax(t, length))
                {
                    if (data == null) { Write(ulong.MaxValue); return; }
                    Write((ulong)data.Length);
                    if (data.Length > 0) { Write(data.Length); Write(data); }
                    Write(0);
                }
                else if (data == null) Write((ushort)0xFFFF);
                else if (data.Length >= 0xFFFF) throw new SqlServerError(8152, "String or binary data would be truncated.");
                else { Write((ushort)data.Length); Write(data); }
                return;
            }
            if (t == "ntext" || t == "text" || t == "image")
            {
                if (isNull) { Write((byte)0); return; }
                byte[] data = v is byte[] b ? b : TextEncoding(t).GetBytes(Convert.ToString(v));
                Write((byte)16); Write(new byte[16]); Write(new byte[8]); Write(data.Length); Write(data);
                return;
            }
            if (isNull) { Write((byte)0); return; }
            var ic = System.Globalization.CultureInfo.InvariantCulture;
            void Len(byte n) { if (nullable) Write(n); }
            switch (t)
            {
                case "int": Len(4); Write(Convert.ToInt32(v, ic)); break;
                case "bigint": Len(8); Write(Convert.ToInt64(v, ic)); break;
                case "smallint": Len(2); Write(Convert.ToInt16(v, ic)); break;
                case "tinyint": Len(1); Write(Convert.ToByte(v, ic)); break;
                case "bit": Len(1); Write((byte)(Convert.ToBoolean(v is string s0 && s0.Length == 1 ? (object)(s0 != "0") : v, ic) ? 1 : 0)); break;
                case "uniqueidentifier":
                    Write((byte)16);
                    Write((v is Guid g ? g : v is byte[] gb ? new Guid(gb) : new Guid(Convert.ToString(v))).ToByteArray()); break;
                case "datetime":
                    DateTime dt = v is DateTime dv ? dv : Convert.ToDateTime(v, ic);
                    int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300m / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    Len(8); Write(days); Write((uint)ticks); break;
                case "float": Len(8); Write(Convert.ToDouble(v, ic)); break;
                case "real": Len(4); Write(Convert.ToSingle(v, ic)); break;
                case "money":
                    long m = (long)decimal.Round(Convert.ToDecimal(v, ic) * 10000m);
                    Len(8); Write((int)(m >> 32)); Write((uint)m); break;
                case "decimal":
                case "numeric":
                    decimal dec = decimal.Round(Convert.ToDecimal(v, ic), scale);
                    int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(dec) * Pow10(scale)));
                    Write((byte)17); Write((byte)(dec < 0 ? 0 : 1));
                    Write(bits[0]); Write(bits[1]); Write(bits[2]); Write(0); break;
                default: throw new SqlServerError(2715, "Column, parameter, or variable: cannot find data type " + typeName + ".");
            }
        }

        static decimal Pow10(int n) { decimal p = 1; while (n-- > 0) p *= 10; return p; }

        public static string Norm(string typeName) => (typeName ?? "nvarchar").ToLowerInvariant();

        /// <summary>The encoding of a character type's text: UCS-2 for the n types and xml, code page 1252 for the others.</summary>
        public static Encoding TextEncoding(string t) => t[0] == 'n' || t == "xml" ? Encoding.Unicode : Ansi;

        public static bool IsMax(string typeName, int length)
        {
            string t = Norm(typeName);
            if (t == "xml") return true;
            if (t != "nvarchar" && t != "varchar" && t != "varbinary") return false;
            return length <= 0 || length > (t == "nvarchar" ? 4000 : 8000);
        }
    }

    /// <summary>Reads TYPE_INFO and values from a request (RPC parameters, bulk-load metadata and rows).</summary>
    public class TdsReader : BinaryReader
    {
        public TdsReader(byte[] data) : base(new MemoryStream(data), Encoding.Unicode) { }

        public bool AtEnd => BaseStream.Position >= BaseStream.Length;

        public string BVarChar() => Encoding.Unicode.GetString(ReadBytes(ReadByte() * 2));
        public string UsVarChar() => Encoding.Unicode.GetString(ReadBytes(ReadUInt16() * 2));

        /// <summary>Reads TYPE_INFO into a column description; Length is in characters for the character types.
        /// bulk: text/ntext/image carry a one-part table name (bulk load) instead of none (RPC); fixedSize is the size of
        /// a fixed-length type (bulk load of a column not null), whose values have no length byte.</summary>
        public ColumnInfo TypeInfo(bool bulk, out int fixedSize)
        {
            var c = new ColumnInfo();
            byte type = ReadByte();
            fixedSize = 0;
            switch (type)
            {
                case 0x30: fixedSize = 1; c.TypeName = "tinyint"; break;
                case 0x34: fixedSize = 2; c.TypeName = "smallint"; break;
                case 0x38: fixedSize = 4; c.TypeName = "int"; break;
                case 0x7F: fixedSize = 8; c.TypeName = "bigint"; break;
                case 0x32: fixedSize = 1; c.TypeName = "bit"; break;
                case 0x3E: fixedSize = 8; c.TypeName = "float"; break;
                case 0x3B: fixedSize = 4; c.TypeName = "real"; break;
                case 0x3D: fixedSize = 8; c.TypeName = "datetime"; break;
                case 0x3C: fixedSize = 8; c.TypeName = "money"; break;
                case 0x26:
                    c.Length = ReadByte();
                    c.TypeName = c.Length == 1 ? "tinyint" : c.Length == 2 ? "smallint" : c.Length == 8 ? "bigint" : "int"; break;
                case 0x68: ReadByte(); c.TypeName = "bit"; break;
                case 0x24: ReadByte(); c.TypeName = "uniqueidentifier"; break;
                case 0x6D: c.TypeName = ReadByte() == 4 ? "real" : "float"; break;
                case 0x6E: c.Length = ReadByte(); c.TypeName = "money"; break;
                case 0x6F: c.Length = ReadByte(); c.TypeName = "datetime"; break;
                case 0x6A: case 0x6C:
                    ReadByte(); c.Precision = ReadByte(); c.Scale = ReadByte(); c.TypeName = type == 0x6A ? "decimal" : "numeric"; break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    {
                        // The five collation bytes are skipped, and varchar and char text is
                        // always decoded with code page 1252. SQL Server instead uses the code
                        // page of the collation that the client sent.
                        ushort max = ReadUInt16(); ReadBytes(5);
                        bool n = type == 0xE7 || type == 0xEF;
                        c.TypeName = (n ? "n" : "") + (type == 0xE7 || type == 0xA7 ? "varchar" : "char");
                        c.Length = max == 0xFFFF ? -1 : n ? max / 2 : max; break;
                    }
                case 0xA5: case 0xAD:
                    {
                        ushort max = ReadUInt16();
                        c.TypeName = type == 0xA5 ? "varbinary" : "binary"; c.Length = max == 0xFFFF ? -1 : max; break;
                    }
                case 0x63: case 0x23: case 0x22:
                    ReadInt32(); if (type != 0x22) ReadBytes(5);
                    if (bulk) UsVarChar();
                    c.TypeName = type == 0x63 ? "ntext" : type == 0x23 ? "text" : "image"; c.Length = -1; break;
                case 0xF1:
                    if (ReadByte() != 0) { BVarChar(); BVarChar(); UsVarChar(); }
                    c.TypeName = "xml"; c.Length = -1; break;
                // Types not in this switch (date, time, datetime2, datetimeoffset, smallmoney and
                // the others) raise error 2715 here, although SQL Server reads them.
                default: throw new SqlServerError(2715, "Column, parameter, or variable: cannot find data type 0x" + type.ToString("X2") + ".");
            }
            return c;
        }

        /// <summary>Reads a value of a type read by TypeInfo. bulk: text/ntext/image come with a text pointer (ROW form)
        /// instead of a four-byte length (RPC form).</summary>
        public object Value(ColumnInfo c, bool bulk, int fixedSize = 0)
        {
            switch (c.TypeName)
            {
                case "nvarchar": case "nchar": case "varchar": case "char": case "varbinary": case "binary": case "xml":
                    {
                        byte[] data;
                        if (c.Length == -1) data = Plp();
                        else { ushort len = ReadUInt16(); data = len == 0xFFFF ? null : ReadBytes(len); }
                        return Decode(c.TypeName, data);
                    }
                case "ntext": case "text": case "image":
                    {
                        int len;
                        if (bulk)
                        {
                            byte ptr = ReadByte();
                            if (ptr == 0) return null;
                            ReadBytes(ptr + 8);
                            len = ReadInt32();
                        }
                        else if ((len = ReadInt32()) == -1) return null;
                        return Decode(c.TypeName, ReadBytes(len));
                    }
            }
            int size = fixedSize > 0 ? fixedSize : ReadByte();
            if (size == 0) return null;
            byte[] b = ReadBytes(size);
            switch (c.TypeName)
            {
                case "tinyint": return b[0];
                case "smallint": return BitConverter.ToInt16(b, 0);
                case "int": return BitConverter.ToInt32(b, 0);
                case "bigint": return BitConverter.ToInt64(b, 0);
                case "bit": return b[0] != 0;
                case "float": return size == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case "real": return BitConverter.ToSingle(b, 0);
                case "uniqueidentifier": return new Guid(b);
                case "datetime":
                    if (size == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0))
                        .AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (decimal)TimeSpan.TicksPerSecond / 300m));
                case "money":
                    if (size == 4) return BitConverter.ToInt32(b, 0) / 10000m;
                    return (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                case "decimal": case "numeric":
                    return new decimal(BitConverter.ToInt32(b, 1), size > 5 ? BitConverter.ToInt32(b, 5) : 0,
                        size > 9 ? BitConverter.ToInt32(b, 9) : 0, b[0] == 0, c.Scale);
            }
            throw new SqlServerError(2715, "Column, parameter, or variable: cannot find data type " + c.TypeName + ".");
        }

        byte[] Plp()
        {
            ulong total = ReadUInt64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int len; (len = ReadInt32()) != 0;) ms.Write(ReadBytes(len), 0, len);
            return ms.ToArray();
        }

        static object Decode(string typeName, byte[] data)
        {
            if (data == null) return null;
            if (typeName == "varbinary" || typeName == "binary" || typeName == "image") return data;
            if (typeName == "xml") return Encoding.Unicode.GetString(data).TrimStart('\uFEFF'); // the client sends XML with a byte-order mark
            return TdsWriter.TextEncoding(typeName).GetString(data);
        }
    }
}
