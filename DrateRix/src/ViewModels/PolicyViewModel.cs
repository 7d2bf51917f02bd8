/*
 * Wraps one policy for its detail screen and fetches, on demand, that policy's risks and the
 * coverages of a chosen risk. Each call creates a new Services instance and passes only the
 * relevant id.
 */
namespace DrateRix.ViewModels
{
    using System.Threading.Tasks;
    using Data;
    using System.Collections.Generic;
    using Models;
    using XLabs.Forms.Mvvm;
    using System;

    public class PolicyViewModel : XLabs.Forms.Mvvm.ViewModel
    {
        private Policy _policy;

        public PolicyViewModel(Policy policy)
        {
            Policy = policy;
        }

        public Policy Policy
        {
            get { return _policy; }
            // Set only from the constructor, so the wrapped policy never changes after
            // construction.
            private set { SetProperty(ref _policy, value); }
        }

        public async Task<IEnumerable<PolicyRisk>> GetPolicyRisks()
        {
            return await new Services().GetPolicyRisksAsync(Policy.Id);
        }

        public async Task<IEnumerable<PolicyRiskCoverage>> GetPolicyRiskCoverages(PolicyRisk risk)
        {
            // risk must be non-null, and only its Id is sent to the service.
            return await new Services().GetPolicyRiskCoveragesAsync(risk.Id);
        }
    }
}
