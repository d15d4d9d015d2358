/*
 * Lazily loaded XML configuration for the card plugin, kept as one static instance. It stores
 * service ids, replenishment bounds, card masks and payment-type mappings in a file under the home
 * path. Instance loads the file on first access. If the file cannot be loaded, the constructor's
 * defaults are written back to it. OrganizationId and ApplicablePaymentTypes are not stored in the
 * file and are read live from other services on each access.
 */
using log4net;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.PaymentSystem.Jetton.Settings;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Xml;
using Brarovo.Front.Common.Ui.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    [System.Xml.Serialization.XmlRoot("Config")]
    public sealed class JettonConfig
    {
        private const string FileName = "braratroCard.front.config.xml";

        /// <summary>
        /// Stays null until EnsureLoaded runs. After that it is only replaced if it is reset to
        /// null, so the file is read at most once per instance lifetime.
        /// </summary>
        private static JettonConfig instance;

        public static JettonConfig Instance
        {
            get
            {
                EnsureLoaded();

                return instance;
            }
        }

        /// <summary>
        /// Private, so instances come only from deserialization or the fallback in Load. Values
        /// read from the XML override these defaults for the elements present in the file, and
        /// missing elements keep the values set here.
        /// </summary>
        private JettonConfig()
        {
            PaymentServiceId = "payment";
            ActivationServiceId = "activation";
            DeactivationServiceId = "deactivation";
            ReplenishmentServiceId = "replenishment";
            ChargeoffServiceId = "charge-off";
            CheckServiceId = "check";
            ConnectionPosServer = "localhost";
            BonusServiceId = "bonus";
            BonusPaymentServiceId = "pay_bonus";
            TransactionRequired = false;
            ShowCardOwnerName = false;
            CardMasks = new List<string>();
            PaymentTypeAndCategoryMapping = new List<PaymentTypeMapping>();
            ChequeAmount = 2;
            PrintErrors = true;
            EnableCategoryMapping = false;
        }

        /// <summary>
        /// Internal, so other code can force loading before the first use of Instance.
        /// </summary>
        internal static void EnsureLoaded()
        {
            if (instance == null)
            {
                instance = Load();
            }
        }

        [System.Xml.Serialization.XmlElement]
        public string PaymentServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string ActivationServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string DeactivationServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string ReplenishmentServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string ChargeoffServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string CheckServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public decimal? ReplenishmentMin { get; set; }

        [System.Xml.Serialization.XmlElement]
        public decimal? ReplenishmentMax { get; set; }

        [System.Xml.Serialization.XmlElement]
        public decimal? ReplenishmentStep { get; set; }

        /// <summary>
        /// Not marked for serialization and has no setter. It always reflects the current
        /// department code rather than a stored value.
        /// </summary>
        public string OrganizationId
        {
            get { return FrontCorporatedProperties.Instance.DepartmentCode; }
        }

        [System.Xml.Serialization.XmlElement]
        public string ConnectionPosServer { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string BonusServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string BonusPaymentServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool TransactionRequired { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string GuestCameServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string GuestLeftServiceId { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool ShowCardOwnerName { get; set; }

        [System.Xml.Serialization.XmlElement]
        public int ChequeAmount { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool PrintErrors { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool BraratroCardInfoInCashCheque { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public List<IPaymentType> ApplicablePaymentTypes
        {
            // If no BraratroCardSettings singleton is registered, this returns a new empty list on
            // each call. Items added to that list are therefore lost, while with a singleton the
            // shared list itself is returned.
            get { return ServiceFactory.Instance.ServerEntities.TryGetSingleton<BraratroCardSettings>()?.ApplicablePaymentTypes ?? new List<IPaymentType>(); }
        }

        [System.Xml.Serialization.XmlArray]
        public List<string> CardMasks { get; set; }

        [System.Xml.Serialization.XmlElement]
        public bool EnableCategoryMapping { get; set; }

        [System.Xml.Serialization.XmlArray]
        public List<PaymentTypeMapping> PaymentTypeAndCategoryMapping { get; set; }
        

        private static JettonConfig Load()
        {
            Log.Info("Loading braratroCard config from " + FullFileName);
            // A LoadState other than Ok, such as a missing or unreadable file, sends control to
            // the default path below.
            var loadResult = SafeObjectStateSaver.TryLoadFromFileSafe(FullFileName, out JettonConfig result);
            if (loadResult != LoadState.Ok)
            {
                // A fresh default config is saved immediately, so the next start finds a file with
                // every element present and editable.
                result = new JettonConfig();
                result.Save();
            }
            return result;
        }

        public void Save()
        {
            SafeObjectStateSaver.SaveToFile(FullFileName, this);
        }
        
        public void UpdateUrl()
        {
            // Removes everything from the first colon onward, for example "localhost:8080" becomes
            // "localhost". The file is saved only when something changed.
            if (ConnectionPosServer.Contains(":"))
            {
                ConnectionPosServer = ConnectionPosServer.Remove(ConnectionPosServer.IndexOf(':'));
                Save();
            }
        }

        /// <summary>
        /// Resolved on every access, so a change to HomePath between calls moves where Load and
        /// Save read and write.
        /// </summary>
        private static string FullFileName
        {
            get { return Path.Combine(HomePathHelper.HomePath, FileName); }
        }

        private static readonly ILog Log = LogFactory.Instance.GetLogger<JettonConfig>();
    }
}
