/*
 * Static helpers: a millisecond clock, string counting, and splitting incoming text into
 * SessionID-led packets with a carry-over for partial ones. They also separate a packet's class
 * name from its JSON and turn a DataTable into a JSON document with shrunken GIF thumbnails. Other
 * helpers convert Base64 and encrypt or decrypt text with AES-256 using the fixed key and IV
 * fields. splitString must get the same Lastpacket variable on every call, so that a packet split
 * across reads is joined again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using CalriNia;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using JsonTools;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Security.Cryptography;

namespace AndroipWinApp
{
    static class MTools
    {
         
        /// <summary>
        /// Milliseconds derived from local DateTime.Now ticks, at 10,000 ticks per millisecond.
        /// Callers only compare differences of two readings.
        /// </summary>
        public static long getMilis() {
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Counts overlapping matches, because each search restarts one character after the last
        /// hit. For example, "aaaa" searched for "aa" gives 3, with hits at 0, 1 and 2.
        /// </summary>
        public static int getStringCount(String val, String searchVal) {
            int count = 0;
            int ind_tmp = -1;
            while (val.IndexOf(searchVal, ind_tmp + 1) > -1) {
                ind_tmp = val.IndexOf(searchVal, ind_tmp + 1);
                count++;
            }
            return count;
        }

         /// <summary>
         /// Lastpacket carries unfinished text between calls, and text without ':{' is dropped when
         /// nothing is pending. Text with no SessionID= is only appended to Lastpacket, and nothing
         /// is returned. Otherwise pending text is put in front and pieces are cut up to the first
         /// ';' after each marker. Any tail without a marker or ';' is kept for the next call. For
         /// example, "SessionID=1:{a};SessionID=2:{" returns "SessionID=1:{a};" and leaves
         /// "SessionID=2:{" pending.
         /// </summary>
         public static string[] splitString(string value, string Separator,ref string Lastpacket)
         {
             value = value.Trim();
             string startWord = "SessionID=";
             List<String> List = new List<string>();

             
             if (value.IndexOf(":{") == -1 && Lastpacket == "")
                 return new string[] { };

             int ind = value.IndexOf(startWord);
             
             if (ind == -1)
             {
                 Lastpacket = Lastpacket + value;
                 value = "";
             }
             else
             {
                 if (!Lastpacket.Equals(""))
                 {
                     value = Lastpacket + value;
                     Lastpacket = "";
                 }

                 while (true)
                 {
                     if (!value.Equals(""))
                     {
                         int pos1 = value.IndexOf(startWord);
                         if (pos1 > -1)
                         {
                             int pos2 = value.IndexOf(";", pos1);
                             if (pos2 > -1)
                             {
                                 // The piece runs from position 0, so any text before the marker
                                 // stays attached to it.
                                 List.Add(value.Substring(0, pos2 + 1));
                                 value = value.Substring(pos2 + 1);
                             }
                             else
                             {
                                 Lastpacket = value;
                                 value = "";
                             }

                         }
                         else if (!value.Equals(""))
                         {
                             Lastpacket = value;
                             value = "";
                         }
                     }
                     else
                         break;
                 }

             }
             String[] sa = new string[List.Count];
             for (int i = 0; i < List.Count; i++) {
                 sa[i] = List[i];             
             }
             return sa;
         }

        /// <summary>
        /// Splits at the first ':', so "Chat:{\"a\":1}" gives clasName "Chat" and jsonString
        /// "{\"a\":1}". With no ':', jsonString becomes the whole packet and the clasName
        /// Substring(0, -1) throws ArgumentOutOfRangeException.
        /// </summary>
        public static void splitJsonPacket(String Packet, ref String jsonString, ref String clasName) {

            jsonString = Packet.Substring(Packet.IndexOf(":") + 1);
            clasName = Packet.Substring(0, Packet.IndexOf(":"));
        }
        /// <summary>
        /// These strings are used as UTF-8 bytes for the AES IV and key, so their byte lengths must
        /// stay 16 and 32. Other lengths make the IV or Key setter throw.
        /// </summary>
        static private String AesIV256 = @"IV_PLACEHOLDER16"; /* 16byte */
        static private String AesKey256 = @"KEY_PLACEHOLDER_32_BYTES_LONG_00"; /* 16*2 = 32byte */
        
        /// <summary>
        /// Returns one JSON object with tablename as its key and an array of row objects, each
        /// field named after its column. Type checks run in order, so a string column named thumb
        /// is written as text, not as an image.
        /// </summary>
        public static String DatabaseToJson(DataTable table, String tablename)
        {
            JArray array = new JArray();            
            for (int i = 0; i < table.Rows.Count; i++)
            {
                JsonTools.Json jt = new Json();
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    // DBNull becomes "" for string columns and JSON null otherwise. Decimals swap
                    // ',' for '.'. Dates are formatted dd/MM/yyyy HH:mm:ss, and any '.' a culture
                    // uses as date separator becomes '/'.
                    if (table.Rows[i][j] == DBNull.Value)
                    {
                        if (table.Columns[j].DataType.ToString() == "System.String")                        
                            jt.putField(table.Columns[j].ColumnName, "");
                        else
                            jt.putField(table.Columns[j].ColumnName, null);
                    }
                    else if (table.Columns[j].DataType.ToString() == "System.Decimal")
                        jt.putField(table.Columns[j].ColumnName, table.Rows[i][j].ToString().Replace(",", "."));
                    else if (table.Columns[j].DataType.ToString() == "System.DateTime")
                        jt.putField(table.Columns[j].ColumnName, Convert.ToDateTime(table.Rows[i][j]).ToString("dd/MM/yyyy HH:mm:ss").Replace(".", "/"));
                    else if (table.Columns[j].DataType.ToString() == "System.String")
                        jt.putField(table.Columns[j].ColumnName, table.Rows[i][j].ToString());
                    else if (table.Columns[j].ColumnName == "thumb")
                    {
                        // Thumbnail bytes are decoded as an image, scaled, re-encoded as GIF and
                        // then Base64, so the JSON carries a small picture instead of the stored
                        // bytes.
                        MemoryStream ms = new MemoryStream((byte[])table.Rows[i][j]);
                        Image returnImage = Image.FromStream(ms);
                        if (table.Rows[i][j] != null)
                        {
                            returnImage = resizeImage(returnImage, 15);
                        }

                        jt.putField(table.Columns[j].ColumnName, Convert.ToBase64String(imageToByteArray(returnImage)));
                    }
                    else if (table.Columns[j].DataType.ToString() == "System.Byte[]")
                    {
                        jt.putField(table.Columns[j].ColumnName, Convert.ToBase64String((byte[])table.Rows[i][j]));

                    }
                    else
                        jt.putField(table.Columns[j].ColumnName, table.Rows[i][j].ToString());
                }
                array.Add(jt.jsonSubClassOBJ);
            }
            JsonTools.Json jt1 = new Json();
            jt1.putField(tablename, array);
            return jt1.toString();           
          
        }
        /// <summary>
        /// Scales to a fixed 100x100 bitmap, copies it into 16-bit RGB565 pixels and sets 72 dpi
        /// before imageToByteArray encodes it.
        /// </summary>
        public static Image resizeImage(Image imgToResize, int percent)
        {
            Size size = new Size(100, 100);

            Bitmap b = new Bitmap(imgToResize, size);
            Bitmap cloneBitmap = b.Clone(new Rectangle(0, 0, b.Width, b.Height), System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
            cloneBitmap.SetResolution(72, 72);
            return cloneBitmap;        
                      
        }
        /// <summary>
        /// Encodes the image as GIF, which allows at most 256 colours, into a new memory stream and
        /// returns its bytes.
        /// </summary>
        public static byte[] imageToByteArray(System.Drawing.Image imageIn) {
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
            return ms.ToArray();
        }
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// Throws FormatException when the input is not valid Base64.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// AES-256 in CBC mode with PKCS7 padding and the fixed key and IV. Output length is the
        /// UTF-8 length rounded up to the next multiple of 16, so 5 bytes give 16 and 16 bytes give
        /// 32.
        /// </summary>
        static public byte[] Encrypt256(string text)
        {
            AesCryptoServiceProvider crypto = new AesCryptoServiceProvider();
            crypto.BlockSize = 128;
            crypto.KeySize = 256;
            crypto.IV = Encoding.UTF8.GetBytes(AesIV256);
            crypto.Key = Encoding.UTF8.GetBytes(AesKey256);
            crypto.Mode = CipherMode.CBC;
            crypto.Padding = PaddingMode.PKCS7;

            byte[] plainText = Encoding.UTF8.GetBytes(text);
            using (ICryptoTransform encryptor = crypto.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(plainText, 0, plainText.Length);
                
            }
        }
        /// <summary>
        /// Reverses Encrypt256 with the same key, IV, mode and padding. Data whose length is not a
        /// multiple of 16, or whose padding does not check out, throws CryptographicException.
        /// </summary>
        static public string Decrypt256(byte[] data)
        {
            AesCryptoServiceProvider crypto = new AesCryptoServiceProvider();
            crypto.BlockSize = 128;
            crypto.KeySize = 256;
            crypto.IV = Encoding.UTF8.GetBytes(AesIV256);
            crypto.Key = Encoding.UTF8.GetBytes(AesKey256);
            crypto.Mode = CipherMode.CBC;
            crypto.Padding = PaddingMode.PKCS7;

            using (ICryptoTransform decryptor = crypto.CreateDecryptor())
            {
                byte[] plainText = decryptor.TransformFinalBlock(data, 0, data.Length);                
                return Encoding.UTF8.GetString(plainText);               
            }
        }

        /// <summary>
        /// Concatenates the arrays in list order. A null list, or one whose arrays are all empty,
        /// returns null rather than an empty array.
        /// </summary>
        public static byte[] GetBytesOfArraylist(List<Byte[]> data)
        {
            if (data == null ) return null;
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < data.Count; i++)
            {
                ms.Write(data[i], 0, data[i].Length);
            }
            if (ms.Length > 0)
                return ms.ToArray();
            else
                return null;            
        }
        
    }
}
