/*
 * Plain data holder for a claim; unlike the observable models, its auto-properties raise no change
 * notifications.
 */
using System;
using XLabs.Data;
using DrateRix.Enums;


namespace DrateRix.Models
{
    public class Claim 
    {
        public String Id { get; set; }
        public String ClaimNumber { get; set; }

        public String InsuredRisk { get; set; }

        public String Company { get; set; }

        public DateTime? Date { get; set; }

        public ClaimStatus Status { get; set; }

        public String PolicyNumber { get; set; }

        public String CompanyReference { get; set; }

        public decimal? Amount { get; set; }
        public String Location { get; set; }

        public String Description { get; set; }

        public String PolicyHolderName { get; set; }

        public String PolicyHolderVAT { get; set; }

        public String PolicyHolderAddress { get; set; }

        public String PolicyHolderCity { get; set; }

        public string DateString
        {
            // Formats Date as zero-padded day, month and four-digit year, using the current
            // culture's date separator for each slash; a null Date yields an empty string.
            get { return String.Format("{0:dd/MM/yyyy}", this.Date); }
        }
    }
}
