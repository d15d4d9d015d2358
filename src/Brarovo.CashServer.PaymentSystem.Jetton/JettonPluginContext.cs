/*
 * Sets up the jetton plugin and holds its static state: the lazily created service facade, the
 * resolved payment system and the payment actions that other code reads through static members.
 * InitContext registers entity types and the external payment type in every environment. When a
 * cash server exists, it also starts building the service in the background and registers payment
 * actions, order item processors, card parsers and the guest info provider. AfterServerStarted
 * must run before the availability checks can pass, because it assigns PaymentSystem.
 * AfterModelsCreated subscribes to cheque printing, and Dispose releases that subscription and the
 * facade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using log4net;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.PaymentSystem.Jetton.OrderItems;
using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
using Brarovo.CashServer.PaymentSystem.Jetton.Cheques;
using Brarovo.CashServer.PaymentSystem.Jetton.Exceptions;
using Brarovo.CashServer.PaymentSystem.Jetton.Settings;
using Brarovo.CashServer.PaymentSystem.Jetton.UI;
using Brarovo.CashServer.PaymentSystem.Jetton.UI.Validators;
using Brarovo.CashServer.Plugins;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using IServiceProvider = System.IServiceProvider;
using Brarovo.Front.Api;
using Brarovo.Front.Common.Ui.Core.CardProcessor.CardParser;
using Brarovo.Front.Common.Ui;
using Brarovo.Front.Controllers;
using Brarovo.Front.Controllers.Core;
using Brarovo.Front.Localization.Resources;
using Brarovo.Framework.Common;
using Brarovo.Framework.Data;


namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    public sealed class JettonPluginContext : ICashServerPluginContext, IDisposable, IGuestInfoProvider
    {
        private const string JettonPaymentSystemName = "jetton";

        /// <summary>
        /// Card type names tied to this plugin, kept in one public list for other code to read.
        /// </summary>
        public static readonly List<string> CardTypes = new List<string>
        {
            "jetton",
            "auth",
            "magnet",
        };

        public static readonly DialogValidator DefaultCardDialogValidator = new CardDialogValidator();

        private static readonly ILog Log = LogFactory.Instance.GetLogger<JettonPluginContext>();

        /// <summary>
        /// Holds the cheque-printing subscription created in AfterModelsCreated, so that Dispose
        /// can end it; it stays null if the notification service was missing.
        /// </summary>
        private IDisposable _disposeOnCleanUp;

        /// <summary>
        /// Static and only assigned in InitContext when a cash server exists, so reading Service
        /// before that, or without a cash server, dereferences a null Lazy.
        /// </summary>
        private static Lazy<JettonServiceFacade> _service;
        public static JettonServiceFacade Service => _service.Value;

        /// <summary>
        /// Set only in AfterServerStarted, and only when exactly one non-deleted payment system
        /// carries the jetton name; otherwise it stays null.
        /// </summary>
        public static PaymentSystem PaymentSystem { get; private set; }

        private PluginEnvironment _environment;

        public static JettonPaymentActions JettonPaymentActions;

        /// <returns>Message if problem else null</returns>
        public static string CheckAvailabilityAndGetMessage()
        {
            // The checks run in order and return the first problem found. PaymentSystem must be
            // tested first because the later checks dereference it and its ReplenishProduct.
            if (PaymentSystem == null)
            {
                return JettonLocalResources.ErrorConfigNoPaymentSystem;
            }
            // Reading Service here forces the lazy facade to be created if the background task has
            // not already done so.
            if (!Service.CompatiblePaymentTypes.Any())
            {
                return JettonLocalResources.ErrorConfigNoPaymentType;
            }
            if (PaymentSystem.ReplenishProduct == null)
            {
                return JettonLocalResources.ErrorConfigNoReplenishProduct;
            }
            if (PaymentSystem.ActivationProducts.Count == 0)
            {
                return JettonLocalResources.ErrorConfigNoActivationProducts;
            }
            // A replenish product priced at zero makes the configuration unusable, so it is
            // reported even though the product exists.
            if (PaymentSystem.ReplenishProduct.SalePrice == decimal.Zero)
            {
                return JettonLocalResources.ErrorConfigZeroReplenishPrice;
            }
            if (PaymentSystem.ReplenishProduct.CookingPlaceType == null)
            {
                return JettonLocalResources.ErrorConfigNoReplenishCookingPlace;
            }
            // One activation product without a cooking place type is enough to fail the check.
            if (PaymentSystem.ActivationProducts.Exists(i => i.CookingPlaceType == null))
            {
                return JettonLocalResources.ErrorConfigNoActivationCookingPlace;
            }
            if (String.IsNullOrEmpty(JettonConfig.Instance.OrganizationId))
            {
                return JettonLocalResources.ErrorConfigNoOrganizationId;
            }

            return null;
        }

        /// <summary>
        /// Returns true when the configuration is complete; otherwise it shows the first problem in
        /// an OK message box and returns false.
        /// </summary>
        public static bool CheckAvailabilityAndShowMessage()
        {
            var message = CheckAvailabilityAndGetMessage();
            if (message == null)
            {
                return true;
            }
            UI.JettonViewManager.ViewManager.MessageBox.ShowOk(message, JettonLocalResources.ErrorConfigTitle);
            return false;
        }

        /// <summary>
        /// Used where a caller needs to abort, turning the first configuration problem into a
        /// JettonAvailabilityException.
        /// </summary>
        public static void CheckAvailabilityThrow()
        {
            var message = CheckAvailabilityAndGetMessage();
            if (message == null)
            {
                return;
            }
            throw new JettonAvailabilityException(message);
        }

        /// <summary>
        /// Checks only that a cafe session is open on the default cash register, shows an error box
        /// when it is not, and returns true when ordering can proceed.
        /// </summary>
        public static bool CheckOrderAvailabilityMessage()
        {
            string message = null;
            if (!ServiceFactory.Instance.CafeSessions.IsCafeSessionOpen(ServiceFactory.Instance.LocalDevices.DefaultCashRegister))
            {
                message = JettonLocalResources.ErrorConfigNoCafeSession;
            }
            if (message != null)
            {
                UI.JettonViewManager.ViewManager.MessageBox.ShowError(message);
            }
            return message == null;
        }

        void ICashServerPluginContext.InitContext(PluginEnvironment pluginEnvironment)
        {
            _environment = pluginEnvironment;
            // Without a cash server no facade is created, so Service and the static members that
            // depend on it must not be used in that environment.
            if (pluginEnvironment.IsCashServerExists())
            {
                _service = new Lazy<JettonServiceFacade>(() => new JettonServiceFacade());
                // Builds the facade off the UI thread while server stopping is disabled, so a stop
                // cannot interrupt the construction.
                Task.Run(() =>
                        {
                            // DisableServerStopping has to be called on the UI thread. If a stop
                            // is already requested, null comes back and the task ends without
                            // creating the service.
                            var disableStopping = UiDispatcher.Execute(() =>
                            {
                                return !MainControllerInstance.Instance.StopRequested
                                    ? MainControllerInstance.Instance.DisableServerStopping()
                                    : null;
                            });
                            if (disableStopping == null)
                            {
                                return null;
                            }
                            try
                            {
                                // Touching Service creates the facade through the Lazy, so a later
                                // access on the UI thread finds it ready.
                                return Service;
                            }
                            finally
                            {
                                // Runs even if construction throws, so server stopping is always
                                // enabled again on the UI thread; the exception is then passed to
                                // the UI thread.
                                UiDispatcher.Execute(() =>
                                {
                                    disableStopping.Dispose();
                                });
                            }
                        }
                    )
                    .RethrowExceptionToUiThread();

                JettonConfig.EnsureLoaded();
            }

            // Entity types are registered in every environment, including one without a cash
            // server, so stored jetton objects can still be resolved by full type name.
            EntitiesRegistryBase.AddTypeWithFullName<JettonPaymentItem>();
            EntitiesRegistryBase.AddTypeWithFullName<JettonOrderItemData>();
            EntitiesRegistryBase.AddTypeWithFullName<JettonReplenishmentData>();
            EntitiesRegistryBase.AddTypeWithFullName<JettonActivationData>();
            EntitiesRegistryBase.AddTypeWithFullName<JettonCard>();
            EntitiesRegistryBase.AddTypeWithFullName<JettonCardTransaction>();
            EntitiesRegistryBase.AddTypeWithFullName<JettonCheque>();
            EntitiesRegistryBase.AddTypeWithFullName<JettonMapping>();
            EntitiesRegistryBase.AddTypeWithFullName<BraratroCardBonus>();

            EntitiesRegistryBase.AddTypeWithFullName<BraratroCardSettings>();
            ObjectConverter.PutCashServerType<BraratroCardSettings>();

            // Binds the external payment type to the jetton name, the same name AfterServerStarted
            // and IsCompatiblePaymentType match against.
            NonCashPaymentType.RegisterExternalPaymentType(JettonPaymentSystemName, new JettonPaymentType());

            // Payment actions, processors, card parsers and the guest info provider all rely on
            // the service facade, so they are registered only when a cash server exists.
            if (pluginEnvironment.IsCashServerExists())
            {
                JettonPaymentActions = new JettonPaymentActions();
                ServiceFactory.Instance.PaymentActions.RegisterPaymentAction(JettonPaymentActions);

                ServiceFactory.Instance.PaymentActions.RegisterServiceOrderItemProcessor<JettonActivationData, JettonActivationProcessor>();
                ServiceFactory.Instance.PaymentActions.RegisterServiceOrderItemProcessor<JettonReplenishmentData, JettonReplenishmentProcessor>();

                ServiceFactory.Instance.CardParsers.AddParser(new JettonCardParser());
                ServiceFactory.Instance.CardParsers.AddParser(new BraratroCardAuthorizedParser());
                ServiceFactory.Instance.CardParsers.AddParser(new BraratroCardGuestAuthParser());
                ServiceFactory.Instance.CardParsers.AddParser(new MagnetCardParser());
                
                ServiceFactory.Instance.GuestInfo.RegisterGuestInfoProvider(this);
            }
        }

        void ICashServerPluginContext.AfterServerStarted()
        {
            // No match or more than one match leaves PaymentSystem unassigned and only logs a
            // warning, so the availability check below will then report the missing payment
            // system.
            var paymentSystems = ServiceFactory.Instance.ServerEntities.GetAllNotDeleted<PaymentSystem>(system => system.Name == JettonPaymentSystemName);

            if (paymentSystems.Count == 0)
            {
                Log.Warn("Jetton payment system is missing.");
            }
            else if (paymentSystems.Count > 1)
            {
                Log.Warn("Multiple jetton payment systems.");
            }
            else
            {
                PaymentSystem = paymentSystems[0];
            }

            string message = CheckAvailabilityAndGetMessage();
            if (message != null)
            {
                Log.Info("braratroCard configuration problem: " + message);
            }
        }

        /// <summary>
        /// Adds entries to the mapping for every jetton non-cash payment type and every non-deleted
        /// product category that lacks one. Existing entries are never changed or removed. For
        /// example, with two jetton types and three categories, an empty mapping ends up with two
        /// type entries, each holding three category entries.
        /// </summary>
        public static void InitOrUpdateCategoryMapping(List<PaymentTypeMapping> mapping)
        {
            var types =
                ServiceFactory.Instance.ServerEntities.GetAllNotDeleted<IPaymentType>()
                .OfType<NonCashPaymentType>()
                .Where(pt => pt.PaymentSystem != null && pt.PaymentSystem.Name == JettonPaymentSystemName)
                .ToList();

            // With no jetton payment types, the method returns before saving, so the config is
            // left untouched.
            if (types.Count == 0)
            {
                Log.Info("There is no braratroCard payment types to extended mapping.");
                return;
            }

            var categories = ServiceFactory.Instance.ServerEntities.GetAllNotDeleted<IProductCategory>().ToList();

            foreach (var type in types)
            {
                // SingleOrDefault throws if the list already holds two entries with the same id,
                // so ids in the mapping must be unique.
                var typeMapping = mapping.SingleOrDefault(m => m.Id == type.Id);
                if (typeMapping == null)
                {
                    typeMapping = new PaymentTypeMapping
                    {
                        Id = type.Id,
                        PaymetTypeName = type.Name
                    };
                    // A new type entry starts with one empty extended operation.
                    typeMapping.ExtendedOperations.Add(string.Empty);
                    mapping.Add(typeMapping);
                    Log.InfoFormat("Adding payment type {0} ({1})", typeMapping.PaymetTypeName, typeMapping.Id);
                }

                foreach (var category in categories)
                {
                    var categoryMapping = typeMapping.CategoryMapping.SingleOrDefault(m => m.Id == category.Id);

                    if (categoryMapping == null)
                    {
                        categoryMapping = new ProductCategoryMapping
                        {
                            Id = category.Id,
                            CategoryName = category.Name,
                            CountCategoryOperationId = string.Empty,
                            SumCategoryOperationId = string.Empty,
                        };
                        typeMapping.CategoryMapping.Add(categoryMapping);
                        Log.InfoFormat("Adding category {0} ({1})", categoryMapping.CategoryName, categoryMapping.Id);
                    }
                }
            }

            // Saves after every run that found at least one type, even when nothing was added.
            JettonConfig.Instance.Save();
        }

        public void AfterModelsCreated(IServiceProvider serviceProvider)
        {
            // The configuration screen is registered only when the main controller exists.
            if (_environment.IsMainControllerExists())
            {
                ((Brarovo.Front.Main.MVC.ViewManager)Controller.ViewManager).RegisterPluginScreen<JettonConfigPageState>("braratroCard", PluginConfigPageRequirements.None | PluginConfigPageRequirements.NetworkConfig);
            }

            INotificationService notificationService = serviceProvider.GetService(typeof(INotificationService)) as INotificationService;
            if (notificationService == null)
            {
                Log.Error("Notification service not found");
            }
            else
            {
                // The handler receives every cash register cheque printing notification until
                // Dispose ends the subscription.
                _disposeOnCleanUp = notificationService.CashChequePrinting.Subscribe(BraratroCardChequeSubscriber.OnCashRegisterChequePrinted);
            }
        }

        public void Dispose()
        {
            Log.Debug("Cleaning up.");
            // The null check on _service covers the case where InitContext ran without a cash
            // server. Reading Service still creates the facade if the background task never did,
            // and then disposes it.
            if (_service != null && Service != null)
            {
                Service.Dispose();
            }
            _disposeOnCleanUp?.Dispose();
        }

        public List<Pair<string, decimal>> GetGuestBalance(string cardTrack, out string errorForUser)
        {
            // Passes the card track to the facade, which returns the balance entries and sets any
            // error meant for the user.
            return Service.GetBalance(cardTrack, out errorForUser);
        }

        internal static bool IsCompatiblePaymentType(NonCashPaymentType paymentType)
        {
            // Matches by payment system name alone, so any payment type whose system is named
            // "jetton" counts as compatible.
            return paymentType.PaymentSystem != null && paymentType.PaymentSystem.Name == JettonPaymentSystemName;
        }
    }
}
