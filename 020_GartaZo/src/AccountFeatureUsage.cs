using System;
using System.Xml;

namespace GartaZo
{
    /// <summary>
    /// Individual feature usage statistics
    /// </summary>
    public class AccountFeatureUsage
    {
        private string featureName;
        private long totalUsageAmount;
        private DateTime usageStartDate;
        private DateTime usageEndDate;

        /// <summary>
        /// Name of feature
        /// </summary>
        public string FeatureName
        {
            get { return featureName; }
        }

        /// <summary>
        /// Total usage of the feature
        /// </summary>
        public long TotalUsageAmount
        {
            get { return totalUsageAmount; }
        }

        /// <summary>
        /// Starting date of the feature usage statistics
        /// </summary>
        public DateTime UsageStartDate
        {
            get { return usageStartDate; }
        }

        /// <summary>
        /// Ending date of the feature usage statistics
        /// </summary>
        public DateTime UsageEndDate
        {
            get { return usageEndDate; }
        }

        /// <summary>
        /// Every one of the four child elements is required; a missing one makes SelectSingleNode
        /// return null and the read throws.
        /// </summary>
        internal AccountFeatureUsage(XmlNode node)
        {
            featureName = node.SelectSingleNode("FeatureName").InnerText;
            // TotalUsageAmount is a long, so a value past int range still parses; non-numeric text
            // throws FormatException.
            totalUsageAmount = long.Parse(node.SelectSingleNode("TotalUsageAmount").InnerText);
            // DateTime.Parse uses the current culture, so the same reply text can parse
            // differently on other machines.
            usageStartDate = DateTime.Parse(node.SelectSingleNode("UsageStartDate").InnerText);
            usageEndDate = DateTime.Parse(node.SelectSingleNode("UsageEndDate").InnerText);
        }

        /// <summary>
        /// Returns a text description of this instance
        /// </summary>
        public override string ToString()
        {
            // Dates are left out, so two usages of one feature over different ranges print alike.
            return string.Concat(featureName, ": ", totalUsageAmount);
        }
    }
}
