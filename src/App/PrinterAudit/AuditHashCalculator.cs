/*
 * Builds a single decimal-string fingerprint from six field values: two from the first
 * PrinterAuditData and four from the second, all read once in the constructor. ComputeHash folds
 * their hash codes in a fixed order, using a multiplier and a seed read from embedded data, so
 * swapping two values generally changes the result.
 */
namespace App.PrinterAudit 
{
    using Zenvivia.Printing;
    
    
    internal class AuditHashCalculator 
    {
        private object firstValue, secondValue, thirdValue, fourthValue, fifthValue, sixthValue;

        public AuditHashCalculator(PrinterAuditData first, PrinterAuditData second) 
        {
            firstValue = first[(AuditField)EmbeddedDataReader.ReadInt32(668)];
            this.secondValue = first[(AuditField)EmbeddedDataReader.ReadInt32(672)];
            this.thirdValue = second[(AuditField)EmbeddedDataReader.ReadInt32(676)];
            this.fourthValue = second[(AuditField)EmbeddedDataReader.ReadInt32(680)];
            fifthValue = second[(AuditField)EmbeddedDataReader.ReadInt32(684)];
            this.sixthValue = second[(AuditField)EmbeddedDataReader.ReadInt32(688)];
        }

        public string ComputeHash()
        {
            // z starts as x*y, and each step multiplies the running value by x and adds the next
            // hash. For hashes h1 to h6 the result is x^6·y + x^5·h1 + … + x·h5 + h6.
            int x = EmbeddedDataReader.ReadInt32(656), y = EmbeddedDataReader.ReadInt32(660), z;
            z = x * y + HashOf(firstValue);
            z = x * z + HashOf(secondValue);
            z = x * z + HashOf(thirdValue);
            z = x * z + HashOf(fourthValue);
            z = x * z + HashOf(fifthValue);
            z = x * z + HashOf(sixthValue);
            return z.ToString();
        }

        private int HashOf(object d) 
        {
            // A null field contributes a fixed embedded constant instead of throwing, so a missing
            // value still holds its position in the sum.
            return d != null ? d.GetHashCode() : EmbeddedDataReader.ReadInt32(664);
        }
    }
}
