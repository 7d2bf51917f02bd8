namespace DrateRix.Converters
{
    public static class Hide5LastChars
    {
        /// <summary>
        /// Masks the last five characters of the policy number when the configuration asks for it.
        /// </summary>
        public static string GetPolicyNumber(string policyNumber)
        {
            var configuration = App.CurrentApp?.Configuration;
            if (string.IsNullOrEmpty(policyNumber) || configuration == null || !configuration.IsHideLast5charsPolicy)
                return policyNumber;

            int hidden = System.Math.Min(5, policyNumber.Length);
            return policyNumber.Substring(0, policyNumber.Length - hidden) + new string('*', hidden);
        }
    }
}
