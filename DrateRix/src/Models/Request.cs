/*
 * Request records and LimitacionesLogin, which carries login limits such as minimum and maximum
 * password length; CreateFromPolicy is the one factory, building a pending request from a policy.
 */
using DrateRix.Enums;
using System;

namespace DrateRix.Models
{
    public class LimitacionesLogin
    {
        public bool Success { get; set; }
        public string Resource { get; set; }
        public int MinPasswordLength { get; set; }
        public int MaxPasswordLength { get; set; }
        public bool PassCombinaCar { get; set; }
        public string BrokerEntry { get; set; }
    }

    public class Request
    {
        public RequestType Type { get; set; }
        public RequestStatus Status { get; set; }
        public string Title { get; set; }
        public string ObjectId { get; set; }
        public string Reference { get; set; }
        public DateTime? Date { get; set; }
        public string Description { get; set; }
        public string Observations { get; set; }
        public string Name { get; set; }
        public string Surname1 { get; set; }
        public string Surname2 { get; set; }
        public string Email { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Copies the policy Id into ObjectId and PolicyNumber into Reference and stamps local
        /// DateTime.Now, leaving Title, Description and the person fields null; a null policy
        /// throws NullReferenceException.
        /// </summary>
        public static Request CreateFromPolicy(Policy policy)
        {
            return new Request
            {
                Type = RequestType.Policy,
                Status = RequestStatus.Pending,
                ObjectId = policy.Id,
                Reference = policy.PolicyNumber,
                Date = DateTime.Now
            };
        }
    }
}
