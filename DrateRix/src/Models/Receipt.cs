/*
 * Plain data for a receipt with its policy, payer and billing details; amounts and dates are
 * nullable so missing values stay null instead of zero.
 */
using DrateRix.Enums;
using System;

namespace DrateRix.Models
{
    public class Receipt {
        public string Id { get; set; }
        public ReceiptStatus Status { get; set; }
        public string ReceiptNumber { get; set; }
        public string InsuredRisk { get; set; }
        public string PolicyNumber { get; set; }
        public string Company { get; set; }
        public decimal? Amount { get; set; }
        public DateTime? DueDate { get; set; }
        public string CompanyReference { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime? EffectDate { get; set; }
        public string BillingAddress { get; set; }
        public string BillingAccount { get; set; }
        public string PayerName { get; set; }
        public string PayerVAT { get; set; }
        public string PayerAddress { get; set; }
        public string PayerCity { get; set; }
        public string PayerEmail { get; set; }
        public string PayerPhone { get; set; }

        /// <summary>
        /// Joins EffectDate and DueDate as "dd/MM/yyyy - dd/MM/yyyy"; a null date formats as empty,
        /// so with only DueDate set the text starts with " - ". The "/" follows the current
        /// culture's date separator.
        /// </summary>
        public string EffectPeriod {
            get { return string.Format("{0:dd/MM/yyyy} - {1:dd/MM/yyyy}", EffectDate, DueDate); }
        }
    }
}
