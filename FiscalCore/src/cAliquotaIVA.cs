/*
 * Holds one VAT rate together with the gross amount accumulated for it, and derives the taxable
 * base. Instances compare equal by rate alone.
 */
using System;


namespace FiscalCore
{
    /// <summary>
    /// Class for storing VAT rate information
    /// </summary>
    public class cAliquotaIVA
    {
        /// <summary>
        /// VAT rate value
        /// </summary>
        public decimal Value { get; private set; }

        /// <summary>
        /// VAT rate total
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// VAT rate Ripartizione
        /// </summary>
        public decimal Ripartizione { get; set; }

        /// <summary>
        /// Imponibile
        /// </summary>
        public decimal Imponibile
        {
            get
            {
                // Removes Ripartizione, then takes the amount net of VAT. For example, a Total of
                // 122 at Value 22 with no Ripartizione gives 122 × 100 / 122 = 100.
                decimal v = this.Total - this.Ripartizione;
                return v * 100 / (100 + this.Value);
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="value">VAT rate value</param>
        public cAliquotaIVA( decimal value )
        {
            this.Value = value;
            this.Total = decimal.Zero;
        }

        public override string ToString()
        {
            return string.Format("{0}%", this.Value.ToString("0.00"));
        }

        /// <summary>
        /// Two rates are equal when Value matches, whatever their totals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is cAliquotaIVA)
                return (((cAliquotaIVA)obj).Value == this.Value);
            else
                return base.Equals(obj);
        }
    }
}
