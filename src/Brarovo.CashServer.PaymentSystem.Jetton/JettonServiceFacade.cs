/*
 * Runs card operations against a WCF POS service: payments, replenishment, activation,
 * deactivation, voids, checks, balance, bonuses, category operations and guest visits. Each
 * operation records its result on a cheque and, for sale-type actions and voids, on a locally
 * saved card transaction. Public actions log start and end, then build a delegate in SaleAction,
 * SimpleAction or AbortAction and pass it to ExecuteAction. ExecuteActionMain runs the delegate
 * under a shared lock after CheckState, and turns service, communication, timeout and availability
 * errors into log and user messages. The constructor rewrites the endpoint host and keeps
 * CompatiblePaymentTypes refreshed; Dispose releases the client and that subscription.
 */
namespace Brarovo.CashServer.PaymentSystem.Jetton {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.ServiceModel;
	using System.Transactions;
	using Cheques;
	using Exceptions;
	using Framework.WcfCommon.Internationalization;
	using global::Brarovo.Card.Presentation;
	using global::Brarovo.Card.Presentation.DTO;
	using log4net;
	using global::Brarovo.Front.Localization.Resources;
	using Brarovo.CashServer.Data;
	using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
	using Services;
	using Services.Data.Orders;
	using Framework.Common;
	public sealed class JettonServiceFacade : IDisposable {
		/// <summary>
		/// Owned by this instance and also placed in subscriptions, so disposing subscriptions
		/// closes the client too.
		/// </summary>
		private readonly POSServiceClient client;
		/// <summary>
		/// Null until the first CheckState fetches it, then reused by every Execute call; if
		/// fetching throws it stays null and the next action retries.
		/// </summary>
		private Organization organization;
		
		#region Logging
		private static readonly ILog Log = LogFactory.Instance.GetLogger<JettonServiceFacade>();
		#endregion
		#region CompatiblePaymentTypes
		
		/// <summary>
		/// Replaced as a whole sequence on each refresh rather than modified; AuthorizeCard reads
		/// it to decide which card operations count towards the account sum.
		/// </summary>
		public IEnumerable<NonCashPaymentType> CompatiblePaymentTypes { get; private set; }
		#endregion
		
		/// <summary>
		/// Composite of the client and the Rx refresh subscription, disposed together in Dispose.
		/// </summary>
		private readonly IDisposable subscriptions;
		#region PosService
		private IPOSService PosService {
			get { return client; }
		}
		#endregion
		#region TransactionOptions
		/// <summary>
		/// Read anew for every scope, so a configuration change applies from the next action on;
		/// Suppress keeps the scopes below out of any ambient transaction, Required joins or
		/// creates one.
		/// </summary>
		private static TransactionScopeOption TransactionOptions {
			get {
				if (!JettonConfig.Instance.TransactionRequired)
					return TransactionScopeOption.Suppress;
				return TransactionScopeOption.Required;
			}
		}
		#endregion
		
		/// <summary>
		/// Serializes ExecuteActionMain and Dispose, so the lazy organization load and calls on the
		/// shared client never overlap and disposal waits for an action in progress.
		/// </summary>
		private readonly object mutex = new object();
		#region Constructor
		public JettonServiceFacade() {
			client = new POSServiceClient();
			Uri uri = client.Endpoint.Address.Uri;
			Log.DebugFormat("Correcting service URI from {0}.", uri);
			// Must run before ConnectionPosServer is read so the host below reflects the current
			// configuration.
			JettonConfig.Instance.UpdateUrl();
			var builder = new UriBuilder(uri.Scheme, JettonConfig.Instance.ConnectionPosServer, uri.Port, uri.AbsolutePath);
			string newAddress = builder.ToString();
			client.Endpoint.Address = new EndpointAddress(newAddress);
			Log.DebugFormat("Corrected service URI to {0}.", newAddress);
			
			// Endpoint behaviors must be added before the client opens its channel, which happens
			// on the first service call.
			client.Endpoint.Behaviors.Add(new InternationalizationBehavior(ServiceFactory.Instance.Config.CashServerConfig.LocalizationCultureInfo.Name));
			
			// Sequence: the first NonCashPaymentType change, then the next update-finished signal,
			// then one refresh; Repeat resubscribes so the cycle waits for the next change, giving
			// one refresh per update batch however many entities changed.
			subscriptions = new CompositeDisposable(
				client,
				ServiceFactory.Instance.ServerEntities.GetObserverableFor<NonCashPaymentType>()
					.Take(1)// First change of any NonCashPaymentType
					.Select(e => e.Entity)
					.SelectMany(_ => Brarovo.CashServer.Services.Data.ServerEntitiesUpdateFinished.Observable.Take(1))// Just once so that we don't subscribe each time all entities updates
					.Repeat()// Update CompatiblePaymentTypes each time NonCashPaymentType changes
					.Subscribe(_ => UpdateCompatiblePaymentTypesList()));
			
			// Initial fill, since the subscription only fires after a change.
			UpdateCompatiblePaymentTypesList();
		}
		#endregion
		#region UpdateCompatiblePaymentTypesList
		private void UpdateCompatiblePaymentTypesList() {
			CompatiblePaymentTypes = ServiceFactory.Instance.ServerEntities.GetAllNotDeleted<NonCashPaymentType>(JettonPluginContext.IsCompatiblePaymentType);
		}
		#endregion
		#region Actions
		#region Pay
		/// <summary>
		/// The only sale action whose caller can turn off cheque printing; Replenish, Activate and
		/// Deactivate rely on SaleAction's default of printing.
		/// </summary>
		public void Pay(string paymentTypeId, Guid requestId, string cardExternalId, decimal amount, JettonCardTransaction transaction, JettonCheque cheque, bool printCheque, IBaseOrder order) {
			LogSaleAction(true, "pay", "paymentTypeId", paymentTypeId, requestId, cardExternalId, amount, transaction, cheque);
			try {
				SaleAction(paymentTypeId, requestId, cardExternalId, amount, transaction, cheque, order, printCheque);
			} finally {
				LogSaleAction(false, "pay", "paymentTypeId", paymentTypeId, requestId, cardExternalId, amount, transaction, cheque);
			}
		}
		#endregion
		#region Replenish
		public void Replenish(string productId, Guid requestId, string cardExternalId, decimal amount, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order) {
			LogSaleAction(true, "replenish", "productId", productId, requestId, cardExternalId, amount, transaction, cheque);
			try {
				SaleAction(productId, requestId, cardExternalId, amount, transaction, cheque, order);
			} finally {
				LogSaleAction(false, "replenish", "productId", productId, requestId, cardExternalId, amount, transaction, cheque);
			}
		}
		#endregion
		#region Activate
		public void Activate(string productId, Guid requestId, string cardExternalId, decimal amount, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order) {
			LogSaleAction(true, "activate", "productId", productId, requestId, cardExternalId, amount, transaction, cheque);
			try {
				SaleAction(productId, requestId, cardExternalId, amount, transaction, cheque, order);
			} finally {
				LogSaleAction(false, "activate", "productId", productId, requestId, cardExternalId, amount, transaction, cheque);
			}
		}
		#endregion
		#region Deactivate
		/// <summary>
		/// The service id comes from configuration rather than the caller; amount, transaction and
		/// cheque are handled like any other sale.
		/// </summary>
		public void Deactivate(Guid requestId, String cardExternalId, decimal amount, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order) {
			LogSaleAction(true, "deactivate", "serviceId", JettonConfig.Instance.DeactivationServiceId, requestId, cardExternalId, amount, transaction, cheque);
			try {
				SaleAction(JettonConfig.Instance.DeactivationServiceId, requestId, cardExternalId, amount, transaction, cheque, order);
			} finally {
				LogSaleAction(false, "deactivate", "serviceId", JettonConfig.Instance.DeactivationServiceId, requestId, cardExternalId, amount, transaction, cheque);
			}
		}
		#endregion
		#region VoidTransaction
		/// <summary>
		/// Aborts the service transaction identified by transaction.Id; requestId is not involved
		/// here. The cheque is always printed, on success and on failure.
		/// </summary>
		public void VoidTransaction(String cardExternalId, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order) {
			Log.DebugFormat(
				"Performing void action: cardExternalId={0}, transaction={1}, cheque={2}.",
				CardUtils.MaskCardTrack(cardExternalId),
				transaction,
				cheque);
			try {
				ExecuteAction(
					cheque,
					true,
					delegate {
						Guid transactionId = transaction.Id;
						Log.DebugFormat(
							"Getting accessor with cardExternalId={0}.",
							CardUtils.MaskCardTrack(cardExternalId));
						Accessor accessor = PosService.GetAccessor(cardExternalId);
						Log.DebugFormat("Got accessor with cardExternalId={0}: {1}.", CardUtils.MaskCardTrack(cardExternalId), accessor);
						// Abort, printing and local save share one scope; if printing or saving
						// throws, Complete is skipped and, when transactions are required, the
						// ambient transaction is rolled back.
						using (var scope = new TransactionScope(TransactionOptions)) {
							PosService.Abort(accessor, transactionId);
							Log.Debug("Service response for abort: Success.");
							
							// A void carries no sum, host time or rows, so the cheque gets zero,
							// the default DateTime and an empty row list.
							cheque.Succeeded(
								transaction.JeTransactionId,
								0M,
								default(DateTime),
								new List<BraratroCardRow>(),
								accessor.Number,
								accessor.OwnerName);
							cheque.PrintAndWait(order);
							// No response id exists for an abort, so the transaction is completed
							// with null.
							transaction.SetCompleted(DateTime.Now, null);
							LocalTransactionManager.Instance.SaveTransaction(transaction);
							Log.Debug("Transaction completed, completing scope.");
							scope.Complete();
						}
					},
					order);
			} finally {
				Log.DebugFormat(
					"Performed void action: cardExternalId={0}, transaction={1}, cheque={2}.",
					CardUtils.MaskCardTrack(cardExternalId),
					transaction,
					cheque);
			}
		}
		#endregion
		#region Check
		/// <summary>
		/// Runs the configured check service with amount zero through SimpleAction, filling and
		/// printing the cheque with whatever blocks the service returns.
		/// </summary>
		public void Check(Guid requestId, string cardExternalId, JettonCheque cheque, IBaseOrder order) {
			Log.DebugFormat(
				"Performing check action: serviceId={0}, requestId={1}, cardExternalId={2}, cheque={3}.",
				JettonConfig.Instance.CheckServiceId,
				requestId,
				CardUtils.MaskCardTrack(cardExternalId),
				cheque);
			try {
				SimpleAction(JettonConfig.Instance.CheckServiceId, requestId, cardExternalId, 0, cheque, order);
			} finally {
				Log.DebugFormat(
					"Performed check action: serviceId={0}, requestId={1}, cardExternalId={2}, cheque={3}.",
					JettonConfig.Instance.CheckServiceId,
					requestId,
					CardUtils.MaskCardTrack(cardExternalId),
					cheque);
			}
		}
		#endregion
		#region GetBalance
		/// <summary>
		/// Returns the response blocks as Name/Value pairs. With no cheque and no local transaction
		/// it calls ExecuteActionMain directly rather than ExecuteAction.
		/// </summary>
		public List<Pair<string, decimal>> GetBalance(string cardExternalId, out string errorForUser) {
			// A fresh request id per call, since a balance query has no caller-side request to tie
			// it to.
			var requestId = Guid.NewGuid();
			List<Pair<string, decimal>> result = null;
			Action action = () => {
				var accessor = PosService.GetAccessor(cardExternalId);
				var response = PosService.Execute(requestId, organization, accessor, JettonConfig.Instance.CheckServiceId, 0);

				result = response.Blocks.Select(
					pair => new Pair<string, decimal>(
						pair.Name,
						pair.Value)).ToList();
			};
			string errorForLog = null;
			errorForUser = null;
			try {
				ExecuteActionMain(action, ref errorForLog, ref errorForUser);
			} catch (Exception e) {
				if (errorForLog == null)
					errorForLog = JettonLocalResources.UnknownExceptionError;
				Log.Error(String.Format(JettonLocalResources.ServiceFailedErrorTemplate, errorForLog), e);
				// Known failures are swallowed: the caller gets a null result and errorForUser
				// set. Unclassified exceptions leave errorForUser null and are rethrown.
				if (errorForUser != null)
					Log.DebugFormat("Callback failed with message \"{0}\"", errorForUser);
				else
					throw;
			}
			return result;
		}
		#endregion
		#region AuthorizeCard
		/// <summary>
		/// Does not take the mutex or call CheckState; it sends the configured organization id
		/// directly. The four caught exception kinds yield null with error set; anything else
		/// propagates.
		/// </summary>
		public BraratroCard AuthorizeCard(String cardExternalId, out String error) {
			Log.DebugFormat("Performing authorize card: cardExternalId={0}", CardUtils.MaskCardTrack(cardExternalId));

			try {
				var authInfo = PosService.RequestAuthorization(JettonConfig.Instance.OrganizationId, cardExternalId);
				
				// Deferred LINQ query, re-evaluated for each payment type in the SelectMany below.
				var availableOperations = authInfo.AvailableServices.Select(
					service => new BraratroCardServiceDescr(
						service.External,
						service.Name,
						service.MaxLimit,
						service.UsesLeft,
						service.ExternalMapping,
						authInfo.DeactivationDate));
				
				// Collects every available operation whose ExternalMapping contains the id of a
				// compatible payment type.
				var compatiblePackages = CompatiblePaymentTypes
										.SelectMany(
											paymentType => availableOperations
												.Where(operation => operation.ExternalMapping.Contains(paymentType.Id.ToString())))
										.ToList();

				// Sums only when at least one operation matched and each has a MaxLimit, e.g.
				// limits 100 and 50 give 150, limits 100 and null give null, and no matches give
				// null.
				var cardAccountSum =
					compatiblePackages.Count > 0 && compatiblePackages.All(operation => operation.MaxLimit != null)
						? compatiblePackages.Sum(operation => operation.MaxLimit)
						: null;
				
				var result = new BraratroCard(authInfo.AccessorNumber, authInfo.Name, authInfo.State, availableOperations, cardAccountSum);
				
				Log.DebugFormat("Performed authorize card: cardExternalId={0}", CardUtils.MaskCardTrack(cardExternalId));
				error = null;
				return result;
			} catch (FaultException<CardServiceFault> ex) {
				error = ex.Reason.GetMatchingTranslation().Text;
				Log.Error("Authorizing card business logic error.", ex);
			} catch (FaultException ex) {
				error = JettonLocalResources.UnknownServiceFailedError;
				Log.Error("Authorizing card unexpected error.", ex);
			} catch (CommunicationException ex) {
				error = String.Format(JettonLocalResources.ConnectionFailedErrorTemplate, ex.Message);
				Log.Error("Authorizing card communication error.", ex);
			} catch(TimeoutException ex) {
				error = JettonLocalResources.ServiceTimeoutError;
				Log.Error("Authorizing card timeout error.", ex);
			}
			return null;
		}
		#endregion
		#region Bonus
		/// <summary>
		/// Goes through SimpleAction, so no local transaction is recorded and the cheque is printed
		/// with the sum the service reports.
		/// </summary>
		public void Bonus(string bonusServiceId, Guid requestId, string cardId, decimal amount, JettonCheque cheque, IBaseOrder order) {
			LogSaleAction(true, "bonus", "bonusServiceId", bonusServiceId, requestId, cardId, amount, null, cheque);
			try {
				SimpleAction(bonusServiceId, requestId, cardId, amount, cheque, order);
			} finally {
				LogSaleAction(false, "bonus", "bonusServiceId", bonusServiceId, requestId, cardId, amount, null, cheque);
			}
		}
		#endregion
		#region BonusCancel
		/// <summary>
		/// Uses a throwaway cheque and no order and aborts the service transaction keyed by
		/// requestId; a failure surfaces from AbortAction as an exception.
		/// </summary>
		public void BonusCancel(String cardId, Guid requestId) {
			Log.DebugFormat("Canceling bonus: cardId - {0}, requstId - {1}", CardUtils.MaskCardTrack(cardId), requestId);
			var cheque = new JettonCheque();
			AbortAction(requestId, cardId, cheque, null);
			Log.DebugFormat("Canceled bonus: cardId - {0}, requstId - {1}", CardUtils.MaskCardTrack(cardId), requestId);
		}
		#endregion
		#endregion
		#region Helpers
		/// <summary>
		/// Accessor lookup runs outside the scope; the service call, cheque update, optional
		/// printing and local save run inside it, so a failure in any of them leaves the scope
		/// uncompleted.
		/// </summary>
		private void SaleAction(String serviceId, Guid requestId, String cardExternalId, decimal amount, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order, Boolean printCheque = true) {
			ExecuteAction(
				cheque,
				printCheque,
				delegate {
					Log.DebugFormat(
						"Getting accessor with cardExternalId={0}.",
						CardUtils.MaskCardTrack(cardExternalId));
					Accessor accessor = PosService.GetAccessor(cardExternalId);
					Log.DebugFormat(
						"Got accessor with cardExternalId={0}: {1}.",
						CardUtils.MaskCardTrack(cardExternalId),
						accessor);
					using (var scope = new TransactionScope(TransactionOptions)) {
						ServiceResponse response;
						// The same flag that selects Required or Suppress above also picks the
						// transactional service call.
						if (JettonConfig.Instance.TransactionRequired)
							response = PosService.ExecuteTransactional(requestId, organization, accessor, serviceId, amount);
						else
							response = PosService.Execute(requestId, organization, accessor, serviceId, amount);
						Log.DebugFormat("Service response for process requestId={0}: {1}.", requestId, ResponseToString(response));
						
						// The cheque records the requested amount, while SimpleAction records the
						// sum reported by the service.
						cheque.Succeeded(response.Id, amount, response.HostTime, ConvertChequeRows(response.Blocks), accessor.Number, accessor.OwnerName);
						if (printCheque)
							cheque.PrintAndWait(order);
						// Stores the service response id with the local transaction, so the void
						// path can later read transaction values for the cheque.
						transaction.SetCompleted(DateTime.Now, response.Id);
						LocalTransactionManager.Instance.SaveTransaction(transaction);
						Log.Debug("Transaction completed, completing scope.");
						scope.Complete();
					}
				},
				order);
		}

		/// <summary>
		/// Executes a service without a TransactionScope or a local transaction record; the cheque
		/// gets the response's OperationSum instead of the requested amount.
		/// </summary>
		private void SimpleAction(
			String serviceId,
			Guid requestId,
			String cardExternalId,
			decimal amount,
			JettonCheque cheque,
			IBaseOrder order,
			Boolean printCheque = true) {
			Log.DebugFormat(
				"Performing simple action: serviceId={0}, requestId={1}, cardExternalId={2}, amount={3}, cheque={4}.",
				serviceId,
				requestId,
				CardUtils.MaskCardTrack(cardExternalId),
				amount,
				cheque);
			try {
				ExecuteAction(
					cheque,
					printCheque,
					delegate
					{
						Log.DebugFormat(
							"Getting accessor with cardExternalId={0}.",
							CardUtils.MaskCardTrack(cardExternalId));
						Accessor accessor = PosService.GetAccessor(cardExternalId);
						Log.DebugFormat(
							"Got accessor with cardExternalId={0}: {1}.",
							CardUtils.MaskCardTrack(cardExternalId),
							accessor);
						ServiceResponse response = PosService.Execute(requestId, organization, accessor, serviceId, amount);
						Log.DebugFormat("Service response for execute requestId={0}: {1}.", requestId, ResponseToString(response));

						cheque.Succeeded(response.Id, response.OperationSum, response.HostTime, ConvertChequeRows(response.Blocks), accessor.Number, accessor.OwnerName);
						if (printCheque)
							cheque.PrintAndWait(order);
					},
					order);
			} finally {
				Log.DebugFormat(
					"Performed simple action: serviceId={0}, requestId={1}, cardExternalId={2}, amount={3}, cheque={4}.",
					serviceId,
					requestId,
					CardUtils.MaskCardTrack(cardExternalId),
					amount,
					cheque);
			}
		}

		/// <summary>
		/// Aborts using requestId as the service transaction id. On success the cheque is left
		/// untouched; it is only marked failed and optionally printed by ExecuteAction on error.
		/// </summary>
		private void AbortAction(Guid requestId, String cardExternalId, JettonCheque cheque, IBaseOrder order, Boolean printCheque = true) {
			ExecuteAction(
				cheque,
				printCheque,
				delegate
				{
					Log.DebugFormat(
						"Getting accessor with cardExternalId={0}.",
						CardUtils.MaskCardTrack(cardExternalId));
					Accessor accessor = PosService.GetAccessor(cardExternalId);
					Log.DebugFormat(
						"Got accessor with cardExternalId={0}: {1}.",
						CardUtils.MaskCardTrack(cardExternalId),
						accessor);
					using (var scope = new TransactionScope(TransactionOptions)) {
						PosService.Abort(accessor, requestId);
						Log.Debug("Service response for abort: Success.");
						
						Log.Debug("Transaction completed, completing scope.");
						scope.Complete();
					}
				},
				order);
		}


		/// <summary>
		/// Nothing happens here on success. On failure the cheque is marked failed with the user
		/// message, possibly null, printed if asked, and the error is rethrown.
		/// </summary>
		private void ExecuteAction(JettonCheque cheque, Boolean printCheque, Action action, IBaseOrder order) {
			string errorForLog = null;
			string errorForUser = null;
			try {
				ExecuteActionMain(action, ref errorForLog, ref errorForUser);
			} catch (Exception e) {
				if (errorForLog == null)
					errorForLog = JettonLocalResources.UnknownExceptionError;
				Log.Error(String.Format(JettonLocalResources.ServiceFailedErrorTemplate, errorForLog), e);
				cheque.Failed(errorForUser);
				if (printCheque)
					cheque.Print(order);
				// E.g. a timeout sets errorForUser to ServiceTimeoutError, so the caller gets the
				// plugin exception with that text and the TimeoutException as inner. An
				// unclassified exception leaves it null, is logged as UnknownExceptionError and
				// rethrown as is.
				if (errorForUser != null) {
					Log.DebugFormat("Callback failed with message \"{0}\"", errorForUser);
					throw new JettonException(errorForUser, e);
				}
				throw;
			}
		}

		/// <summary>
		/// Catch order matters: FaultException&lt;CardServiceFault&gt; derives from FaultException,
		/// which derives from CommunicationException, so the more specific handlers must come
		/// first.
		/// </summary>
		private void ExecuteActionMain(Action action, ref string errorForLog, ref string errorForUser) {
			try {
				// CheckState runs inside the lock with the action, so the organization is loaded
				// once and is set before any delegate uses it.
				lock (mutex) {
					CheckState();
					action.Invoke();
				}
			} catch (FaultException<CardServiceFault> ex) {
				errorForUser = ex.Reason.GetMatchingTranslation().Text;
				// The log gets the fault detail message, while the user gets the translated fault
				// reason.
				errorForLog = ex.Detail.Message;
				throw;
			} catch (FaultException) {
				errorForUser = errorForLog = JettonLocalResources.UnknownServiceFailedError;
				throw;
			} catch (CommunicationException ex) {
				errorForUser = errorForLog = String.Format(JettonLocalResources.ConnectionFailedErrorTemplate, ex.Message);
				throw;
			} catch (TimeoutException) {
				errorForUser = errorForLog = JettonLocalResources.ServiceTimeoutError;
				throw;
			} catch (JettonAvailabilityException ex) {
				errorForUser = errorForLog = String.Format(JettonLocalResources.ErrorConfig, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Availability is checked on every action before anything else; the organization is
		/// fetched only while the field is still null.
		/// </summary>
		private void CheckState() {
			JettonPluginContext.CheckAvailabilityThrow();
			if (organization == null) {
				Log.DebugFormat("Getting organization with id={0}.", JettonConfig.Instance.OrganizationId);				
				organization = PosService.GetOrganization(JettonConfig.Instance.OrganizationId);
				Log.DebugFormat("Got organization with id={0}: {1}.", JettonConfig.Instance.OrganizationId, organization);
			}
		}

		/// <summary>
		/// Joins each block's Additional lines with CRLF, e.g. ["a","b"] becomes "a\r\nb"; a null
		/// Additional becomes an empty string.
		/// </summary>
		private static IEnumerable<BraratroCardRow> ConvertChequeRows(IEnumerable<ServiceResponseBlock> blocks) {
			return blocks.Select(
				block => new BraratroCardRow(
					block.Name,
					block.Value,
					block.Additional != null
						? String.Join("\r\n", block.Additional)
						: String.Empty));
		}
		#endregion
		#region IDisposable
		/// <summary>
		/// Taking the lock makes disposal wait for a running action before the client is closed.
		/// </summary>
		public void Dispose() {
			lock (mutex) {
				subscriptions.Dispose();
			}
		}
		#endregion
		
		#region Logging
		/// <summary>
		/// The start flag switches the message between "Performing" and "Performed"; the card value
		/// is masked before logging.
		/// </summary>
		private static void LogSaleAction(
			Boolean start,
			String serviceName,
			String serviceIdName,
			String serviceId,
			Guid requestId,
			String cardExternalId,
			decimal amount,
			JettonCardTransaction transaction,
			JettonCheque cheque) {
			Log.DebugFormat(
				"Perform" + (start ? "ing" : "ed") + " {0} action: {1}={2}, requestId={3}, cardExternalId={4}, amount={5}, transaction={6}, cheque={7}.",
				serviceName,
				serviceIdName,
				serviceId,
				requestId,
				CardUtils.MaskCardTrack(cardExternalId),
				amount,
				transaction,
				cheque);
		}

		private static String ResponseToString(ServiceResponse r) {
			return String.Format(
				"{{{0}: Id={1}, HostTime={2}, Blocks={3}}}",
				r.GetType().Name,
				r.Id,
				r.HostTime,
				r.Blocks != null && r.Blocks.Length != 0
					? "{" + String.Join(", ", r.Blocks.Select(BlockToString).ToArray()) + "}"
					: "<none>");
		}

		private static String BlockToString(ServiceResponseBlock b) {
			return String.Format(
				"{{Name={0}, Value={1}, Additional={2}}}",
				b.Name,
				b.Value,
				b.Additional != null && b.Additional.Length != 0
					? "«" + String.Join("», «", b.Additional) + "»"
					: "<none>");
		}
		#endregion
		#region GuestComing
		public string GuestComing(Guid requestId, string cardExternalId, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order) {
			return GuestVisitsRegistration(requestId, cardExternalId, transaction, cheque, true, order);
		}
		#endregion
		#region GuestLeaving
		public string GuestLeaving(Guid requestId, string cardExternalId, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order) {
			return GuestVisitsRegistration(requestId, cardExternalId, transaction, cheque, false, order);
		}
		#endregion
		#region GuestVisitsRegistration
		/// <summary>
		/// Runs the configured guest service, printing the cheque, then authorizes the card again
		/// to build the message for the cashier. The transaction is only logged.
		/// </summary>
		private string GuestVisitsRegistration(Guid requestId, string cardExternalId, JettonCardTransaction transaction, JettonCheque cheque, Boolean coming, IBaseOrder order) {
			var result = coming ? JettonLocalResources.GuestCameSuccessfull : JettonLocalResources.GuestLeftSuccessfull;
			var serviceId = coming ? JettonConfig.Instance.GuestCameServiceId : JettonConfig.Instance.GuestLeftServiceId;
			Log.DebugFormat(
				"Performing guest action: serviceId={0}, requestId={1}, cardExternalId={2}, transaction={3}, cheque={4}.",
				serviceId,
				requestId,
				CardUtils.MaskCardTrack(cardExternalId),
				transaction,
				cheque);
			try {
				SimpleAction(serviceId, requestId, cardExternalId, 0M, cheque, order);
				
				string error;
				var braratroCard = AuthorizeCard(cardExternalId, out error);

				// If authorization fails, the returned text is its error message instead of a
				// success message.
				if (error.IsNullOrEmpty() && braratroCard != null) {
					var service = braratroCard.Operations.FirstOrDefault(o => o.ServiceId == JettonConfig.Instance.GuestCameServiceId);
					if (service != null) {
						if (service.UsesLeft != null) {
							result = string.Format(coming ? JettonLocalResources.GuestCameSuccessfullWithVisitsCount : JettonLocalResources.GuestLeftSuccessfullWithVisitsCount, service.UsesLeft.Value);
						}
						// Checked after UsesLeft, so when both are present the end-date message
						// wins.
						if (service.DeactivationDate != null) {
							result = string.Format(coming ? JettonLocalResources.GuestCameSuccessfullWithEndDate : JettonLocalResources.GuestLeftSuccessfullWithEndDate, service.DeactivationDate.Value);
						}
					}
				} else {
					result = error;
				}

				return result;
			} catch (JettonException ex) {
				result = ex.Message;
				Log.WarnFormat("Guest action: serviceId={0} with card={1} wasn't executed. Reason {2} ", serviceId, CardUtils.MaskCardTrack(cardExternalId), ex.InnerException);
				return result;
			} finally {
				Log.DebugFormat(
					"Performed action: serviceId={0}, requestId={1}, cardExternalId={2}, transaction={3}, cheque={4}.",
					serviceId,
					requestId,
					CardUtils.MaskCardTrack(cardExternalId),
					transaction,
					cheque);
			}
		}
		#endregion
		#region CategoryOperation
		/// <summary>
		/// Same path as Bonus, but the cheque is never printed, on success or on failure.
		/// </summary>
		public void CategoryOperation(string categoryServiceId, Guid requestId, string cardId, decimal amount, JettonCheque cheque, IBaseOrder order) {
			LogSaleAction(true, "category", "categoryServiceId", categoryServiceId, requestId, cardId, amount, null, cheque);
			try {
				SimpleAction(categoryServiceId, requestId, cardId, amount, cheque, order, false);
			} finally {
				LogSaleAction(false, "category", "categoryServiceId", categoryServiceId, requestId, cardId, amount, null, cheque);
			}
		}
		#endregion
		#region CategoryOperationCancel
		/// <summary>
		/// Abort failures carrying a user message are only logged as warnings, so the caller
		/// continues; unclassified exceptions still propagate and the cheque is not printed.
		/// </summary>
		public void CategoryOperationCancel(JettonCheque cheque, String cardId, Guid requestId, IBaseOrder order) {
			Log.DebugFormat("Canceling operation: cardId - {0}, requstId - {1}", CardUtils.MaskCardTrack(cardId), requestId);
			try {
				AbortAction(requestId, cardId, cheque, order, false);
			} catch (JettonException ex) {
				Log.Warn(ex.Message);
			}			
			Log.DebugFormat("Canceled operation: cardId - {0}, requstId - {1}", CardUtils.MaskCardTrack(cardId), requestId);
		}
		#endregion
	}
}
