using System.Collections.Generic;
using System.Data;
using System;
using System.Runtime.InteropServices;

namespace DbAccess.DbSpecific.ADO
{
    /// <summary>
    /// Represents a read only recordset
    /// </summary>
    public class AdoDataReader : IDataReader
    {
        #region local vars

        private int recordCount;

        #endregion

        #region propeties

        /// <summary>
        /// The recordset the datareader uses to represent the data
        /// </summary>
        protected ADODB.Recordset RecordSet { get; private set; }

        /// <summary>
        /// The AdoCommand that creats this datareader
        /// </summary>
        protected AdoCommand Command { get; private set; }

        #endregion

        #region constructor

        /// <summary>
        /// Creates a new AdoDataReader based on an AdoCommand
        /// </summary>
        /// <param name="command">The AdoCommand which creates the datareader</param>
        public AdoDataReader(AdoCommand command)
        {
            // The recordset is created with a static, server-side, optimistic-lock cursor.
            this.RecordSet = new ADODB.Recordset 
            {
                CursorType=ADODB.CursorTypeEnum.adOpenStatic,
                CursorLocation=ADODB.CursorLocationEnum.adUseServer,
                LockType = ADODB.LockTypeEnum.adLockOptimistic
            };
            // The reader starts closed so that the first Read opens the recordset. Close and
            // Dispose before any Read leave the recordset untouched.
            this.IsClosed = true;
            this.Command = command;
        }
        #endregion

        #region Interface methods and porpeties

        /// <summary>
        /// Not Implemented
        /// </summary>
        public int Depth
        {
            // Depth always throws NotImplementedException.
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// If true, this recordset is closed
        /// </summary>
        public bool IsClosed
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns the amount of record effected by the command
        /// </summary>
        public int RecordsAffected
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns the amount of fields the resultset contains
        /// </summary>
        public int FieldCount
        {
            get { return RecordSet.Fields.Count; }
        }

        public object this[string name]
        {
            get 
            {
                // The match compares names with case-sensitive string.Equals and returns the
                // field's value in the current row. Null means no field has that exact name.
                foreach (ADODB.Field field in RecordSet.Fields) 
                {
                    if (field.Name.Equals(name)) 
                    {
                        return field.Value;
                    }
                }
                return null;
            }
        }

        public object this[int i]
        {
            // This returns the value of the ADODB.Field at index i, the same as the name indexer.
            get { return RecordSet.Fields[i].Value; }
        }

        /// <summary>
        /// Implements the IDisposable interface
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Closes the recordset
        /// </summary>
        public void Close()
        {
            // Only a recordset opened by Read is closed, so calling Close or Dispose more than
            // once is harmless.
            if (!IsClosed) 
            {
                RecordSet.Close();
                IsClosed = true;
            }
        }

        public DataTable GetSchemaTable()
        {
            DataTable schemaTable = new DataTable();
            // Tables are listed from the command's connection, which must be an AdoConnection; any
            // other connection type makes this cast throw InvalidCastException.
            ADODB.Recordset schemaRecordSet = ((AdoConnection)Command.Connection).Connection.OpenSchema(ADODB.SchemaEnum.adSchemaTables);
            // The schema recordset is positioned on its first row before the loop walks it to EOF.
            schemaRecordSet.MoveFirst();
            foreach (ADODB.Field field in schemaRecordSet.Fields)
            {
                // Every schema column is added with the default string type, and each value is
                // stored through ToString, so numbers and dates arrive as text.
                schemaTable.Columns.Add(field.Name);
            }
            while (!schemaRecordSet.EOF) 
            {
                DataRow schemaRow = schemaTable.NewRow();
                List<string> values = new List<string>(); ;
                foreach (ADODB.Field field in schemaRecordSet.Fields)
                {
                    // ToString is called on every field value, so each value in the schema
                    // recordset must be non-null.
                    values.Add(field.Value.ToString());
                }
                schemaTable.Rows.Add( values.ToArray() );
                schemaRecordSet.MoveNext();
            }
            return schemaTable;
        }

        /// <summary>
        /// Moves to the Next Recordset
        /// </summary>
        /// <returns></returns>
        public bool NextResult()
        {
            object output = null;
            // The value returned through output becomes RecordsAffected. A null output converts to
            // 0.
            ADODB.Recordset next = RecordSet.NextRecordset(out output);
            System.IFormatProvider provider = new System.Globalization.NumberFormatInfo();
            RecordsAffected = System.Convert.ToInt32(output,provider);
            // No next recordset means no further result; otherwise the reader goes on with it,
            // and its first Read stays on its first row.
            if (next == null) 
            {
                return false;
            }
            RecordSet = next;
            recordCount = 0;
            return true;
        }

        /// <summary>
        /// Goes to the next record
        /// </summary>
        /// <returns>If true there were another record</returns>
        public bool Read()
        {
            if (this.IsClosed) 
            {
                // The recordset is opened lazily on the first Read, with the command built by the
                // AdoCommand. A reader therefore runs its query only once a caller starts reading,
                // and recordCount restarts at zero for the new cursor.
                RecordSet.Open(Command.Command, Type.Missing, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                this.IsClosed = false;
                recordCount = 0;
            }
            // A result with no rows is already at EOF straight after opening, so the first Read
            // returns false without moving.
            if (RecordSet.EOF) 
            {
                return false;
            }
            // The first successful Read stays on the first row via MoveFirst, and every later Read
            // advances one row. With three rows, Read returns true three times and false on the
            // fourth call.
            if (recordCount == 0)
            {
                RecordSet.MoveFirst();
            }
            else 
            {
                RecordSet.MoveNext();
            }
            if (RecordSet.EOF) 
            {
                return false;
            }
            // recordCount only tells the first Read apart from later ones; it counts rows read so
            // far, not rows in the result.
            recordCount++;
            return true;
        }

        /// <summary>
        /// Gets a boolean from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public bool GetBoolean(int i)
        {
            // Each typed getter accepts only the ADO field types listed in its check. Any other
            // field type throws before the value is read.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adBoolean))
            {
                return (bool)RecordSet.Fields[i].Value;
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets a byte (one byte integer) from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        public byte GetByte(int i)
        {
            // Only adSmallInt fields pass this check before the value is converted to byte.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSmallInt))
            {
                return Convert.ToByte(RecordSet.Fields[i].Value);
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets an array of bytes
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <param name="fieldOffset">Start index on the array</param>
        /// <param name="buffer">to what array the array should be copied</param>
        /// <param name="bufferoffset">Where the copied array should be placed</param>
        /// <param name="length">How much should be copied</param>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            byte[] source = (byte[])RecordSet.Fields[i].Value;
            // Both ranges must fit before anything is copied. With a 10-byte field and fieldOffset
            // 4, a length of 6 copies bytes 4 to 9, while a length of 7 throws. On success the
            // return value is always the requested length.
            if (source.Length >= fieldOffset + length && buffer.Length >= bufferoffset + length) 
            {
                System.Array.Copy(source, fieldOffset, buffer, bufferoffset, length);
                return length;
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets a char from current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public char GetChar(int i)
        {
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adChar))
            {
                return Convert.ToChar(RecordSet.Fields[i].Value);
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets an array of chars
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <param name="fieldoffset">Start index on the array</param>
        /// <param name="buffer">to what array the array should be copied</param>
        /// <param name="bufferoffset">Where the copied array should be placed</param>
        /// <param name="length">How much should be copied</param>
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            char[] source = ((string)RecordSet.Fields[i].Value).ToCharArray();
            // This applies the same bounds rule as GetBytes, counted in chars. The field value
            // must be a string for the cast above to succeed.
            if (source.Length >= fieldoffset + length && buffer.Length >= bufferoffset + length)
            {
                System.Array.Copy(source, fieldoffset, buffer, bufferoffset, length);
                return length;
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public IDataReader GetData(int i)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Gets the name of the type of the value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public string GetDataTypeName(int i)
        {
            // This returns the ADODB.DataTypeEnum member name of the field type, not a
            // database-specific type name.
            return RecordSet.Fields[i].Type.ToString();
        }

        /// <summary>
        /// Gets a DateTime value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public DateTime GetDateTime(int i)
        {
            // Any of the four ADO date and time types is accepted here.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adDate) || RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adDBTime) || RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adDBDate) || RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adDBTimeStamp))
            {
                return (DateTime)RecordSet.Fields[i].Value;
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets a decimal value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public decimal GetDecimal(int i)
        {
            // This check accepts every integer, floating and exact numeric ADO type, including
            // 64-bit and unsigned ones, before converting to decimal.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adBigInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adDecimal) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adDouble) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adInteger) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adNumeric) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSingle) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adTinyInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedBigInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedTinyInt)
            ) 
            {
                return Convert.ToDecimal(RecordSet.Fields[i].Value);
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets a double(64 bit floating point number) value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public double GetDouble(int i)
        {
            // The accepted types exclude the 64-bit and decimal ADO types.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adDouble) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adInteger) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adNumeric) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSingle) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adTinyInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedTinyInt)
            ) 
            {
                return Convert.ToDouble(RecordSet.Fields[i].Value);
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Not Implemented
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public System.Type GetFieldType(int i)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Gets a float(32 bit floating pointer number) value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public float GetFloat(int i)
        {
            // The accepted types are the 32-bit-or-smaller integer types and adSingle; adDouble is
            // not included.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adInteger) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSingle) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adTinyInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedTinyInt)
            ) 
            {
                return Convert.ToSingle(RecordSet.Fields[i].Value);
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Guid GetGuid(int i)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets a short(16 bit signed integer) value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public short GetInt16(int i)
        {
            // The accepted types include adUnsignedInt alongside the 16-bit and 8-bit types.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adTinyInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedTinyInt)) 
            {
                return Convert.ToInt16(RecordSet.Fields[i].Value);
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets an integer(32 bit signed integer) value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public int GetInt32(int i)
        {
            // The accepted types are the ADO integer types up to 32 bits.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adInteger) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adTinyInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedTinyInt)) 
            {
                return Convert.ToInt32(RecordSet.Fields[i].Value);
            }
            else 
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets a long(64 bit signed integer) value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public long GetInt64(int i)
        {
            // The accepted types are the ADO integer types up to 64 bits, signed and unsigned.
            if (RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adInteger) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adTinyInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedSmallInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedTinyInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adUnsignedBigInt) ||
                RecordSet.Fields[i].Type.Equals(ADODB.DataTypeEnum.adBigInt)
            ) 
            {
                return Convert.ToInt64(RecordSet.Fields[i].Value);
            }
            else
            {
                throw new System.NullReferenceException();
            }
        }

        /// <summary>
        /// Gets the name of the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public string GetName(int i)
        {
            return RecordSet.Fields[i].Name;
        }

        /// <summary>
        /// Gets the index of a contained in the resultset field based on a name
        /// </summary>
        /// <param name="name">The field name</param>
        /// <returns></returns>
        public int GetOrdinal(string name)
        {
            // Names are compared case-sensitively. A name that is not found returns -1 rather than
            // throwing.
            for (int i = 0; i < RecordSet.Fields.Count; i++) 
            {
                if (RecordSet.Fields[i].Name.Equals(name)) 
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets a string value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public string GetString(int i)
        {
            // ToString is called on the field value directly, so that value must be non-null.
            return RecordSet.Fields[i].Value.ToString();
        }

        /// <summary>
        /// Gets an object containing the value in the field from the current row
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public object GetValue(int i)
        {
            return RecordSet.Fields[i].Value;
        }

        /// <summary>
        /// Fills values with the values contained on the current row
        /// </summary>
        /// <param name="values">The array to be filled</param>
        /// <returns>How many values where written</returns>
        public int GetValues(object[] values)
        {
            // The array must hold at least FieldCount entries. Any slots beyond FieldCount are
            // left unchanged, and a shorter array throws.
            if (values.Length >= RecordSet.Fields.Count) 
            {
                for (int i = 0; i < RecordSet.Fields.Count; i++) 
                {
                    values[i] = RecordSet.Fields[i].Value;
                }
                return RecordSet.Fields.Count;

            }
            else 
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns if the value contain int he fiel from the current row is an empty
        /// </summary>
        /// <param name="i">The field index (0 based)</param>
        /// <returns></returns>
        public bool IsDBNull(int i)
        {
            // The result depends on the value in the current row being a database null.
            return RecordSet.Fields[i].Value is DBNull;
        }
        #endregion
    }
}
