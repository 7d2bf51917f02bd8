/*
 * Plain data records for an insurance policy, its risks and their coverages, linked by string ids:
 * PolicyRisk.PolicyId points to a Policy and PolicyRiskCoverage.PolicyRiskId to a PolicyRisk.
 */
using DrateRix.Enums;
using System;

namespace DrateRix.Models {
    public class Policy {
        public string Id { get; set; }
        public string InsuredRisk { get; set; }
        public string PolicyNumber { get; set; }
        public string Company { get; set; }
        public DateTime? Expiration { get; set; }
        public PolicyType Type { get; set; }
        public string Product { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime? FirstEffect { get; set; }
        public string PolicyHolderName { get; set; }
        public string PolicyHolderVAT { get; set; }
        public string PolicyHolderAddress { get; set; }
        public string PolicyHolderCity { get; set; }
        public string PolicyHolderEmail { get; set; }
        public string PolicyHolderPhone { get; set; }

        public string RamoName { get; set; }

        /// <summary>
        /// Formats Expiration as dd/MM/yyyy, so day 9 of month 3 shows as 09/03 plus the year; a
        /// null Expiration gives an empty string, and "/" becomes the current culture's date
        /// separator.
        /// </summary>
        public string EffectPeriod {
            get { return string.Format("{0:dd/MM/yyyy}", Expiration); }
        }

        public DateTime? Effect { get; set; }
        /// <summary>
        /// Same dd/MM/yyyy rendering for Effect, empty when Effect is null.
        /// </summary>
        public string EffectDate { get { return string.Format("{0:dd/MM/yyyy}", Effect); } }
    }

    public class PolicyRiskCoverage {
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so a coverage can carry no exemption or capital amount at all instead of zero.
        /// </summary>
        public decimal? Exemption { get; set; }
        public decimal? Capital { get; set; }
        public string PolicyRiskId { get; set; }
    }

    public class PolicyRisk {
        /// <summary>
        /// String key of the risk table; NewClaim copies Type, Risk and RawDescription from this
        /// record.
        /// </summary>
        [SQLite.PrimaryKey]
        public string Id { get; set; }
        public string Type { get; set; }
        public string Risk { get; set; }
        public string Description { get; set; }
        public string PolicyId { get; set; }
        public string RawDescription { get; set; }
        public string Direccion { get; set; }
        public string CP { get; set; }
        public string Localidad { get; set; }
        public string Pais { get; set; }
    }
}
