namespace App.PrinterAudit {
    using System;
    
    
    [System.Security.SecuritySafeCritical]
    internal class StringTable {
        
        internal static readonly byte[] stringData;
        
        static StringTable() {
            if ((stringData == null)) {
                string y = "Rm1hLlByaW50aW5nJA==";
                byte[] x = System.Convert.FromBase64String(y);
                y = System.Text.Encoding.UTF8.GetString(x, 0, x.Length);
                System.IO.Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(y);
                stringData = ResourceStreamReader.ReadBytes(97L, s);
            }
        }
        
        public StringTable() {
        }
        
        internal static string Lookup(int i) {
            int i2 = 0;
            if (((stringData[i] & 128) 
                        == 0)) {
                i2 = stringData[i];
                i = (i + 1);
            }
            else if (((stringData[i] & 64) 
                        == 0)) {
                i2 = ((stringData[i] & 1073741951) 
                            << 8);
                i2 = (i2 | stringData[(i + 1)]);
                i = (i + 2);
            }
            else {
                i2 = ((stringData[i] & -193) 
                            << 24);
                i2 = (i2 | (stringData[(i + 1)] 
                            << 16));
                i2 = (i2 | (stringData[(i + 2)] 
                            << 8));
                i2 = (i2 | stringData[(i + 3)]);
                i = (i + 4);
            }
            if ((i2 < 1)) {
                return string.Empty;
            }
            string s = System.Text.Encoding.Unicode.GetString(stringData, i, i2);
            return string.Intern(s);
        }
    }
}
