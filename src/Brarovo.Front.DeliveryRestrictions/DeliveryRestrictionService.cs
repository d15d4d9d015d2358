/*
 * Decides whether a delivery order may be placed and which delivery terminals may serve it, using
 * the restriction settings carried in each request. GetAllowedRestrictions returns every allowed
 * item ordered by priority. CheckIfDeliveryAllowed validates one order, optionally tied to a
 * department or terminal. Both hand off to the external assignation service when the restrictions
 * ask for it. Otherwise they run the validator's minimum-sum and date checks on the whole set,
 * then match items by address: directly when zones are unused or manually defined, else through
 * the geocoding service's zone lookup. The only mutable state is the cached external-assignation
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.Framework.Common;
using Brarovo.Front.DeliveryRestrictions.Exceptions;
using Brarovo.Front.DeliveryRestrictions.Restrictions;
using Brarovo.Front.Localization.Resources;
using NotNullAttribute = Brarovo.Framework.Attributes.JetBrains.NotNullAttribute;

namespace Brarovo.Front.DeliveryRestrictions
{
	//Сервис проверки соответствия условиям доставки
	class DeliveryRestrictionService
	{

		//Сервис назначения доставки
		[NotNull]
		readonly IDeliveryExternalAssignationService deliveryExternalAssignationService;
		//Сервис определения координат
		[NotNull]
		readonly IDeliveryOrderGeocodeService deliveryOrderGeocodeService;
		//Валидатор ограничений
		[NotNull]
		readonly DeliveryRestrictionsValidator validator;
		//Признак использования внешних сервисов
		bool? isExternalAssignationEnabled;
		//Логгер
		[NotNull]
		readonly ILog log = LogFactory.Instance.GetLogger(typeof(DeliveryRestrictionService));

		//Конструктор
		internal DeliveryRestrictionService(
			[NotNull] IDeliveryExternalAssignationService deliveryExternalAssignationService,
			[NotNull] IDeliveryOrderGeocodeService deliveryOrderGeocodeService)
		{
			// Both collaborators are required; the validator is created here and shared by every
			// check of this instance.
			this.deliveryExternalAssignationService = deliveryExternalAssignationService ?? throw new ArgumentNullException("deliveryExternalAssignationService");
			this.deliveryOrderGeocodeService = deliveryOrderGeocodeService ?? throw new ArgumentNullException("deliveryOrderGeocodeService");
			validator = new DeliveryRestrictionsValidator();
		}

		//Получить адрес вида "Город, Улица, Дом/Корпус" для геокодирования
		[NotNull]
		internal string GetAddressForGeocoding([NotNull] string cityName, [NotNull] string streetName, [NotNull] string house, [CanBeNull] string building, [NotNull] string index, [CanBeNull] string geocodeFormat)
		{
			// A non-empty custom format takes precedence; its placeholders {0}..{4} receive city,
			// street, house, building and index in that order.
			if(!String.IsNullOrEmpty(geocodeFormat))
			{
				try
				{
					// Building may be null here; String.Format renders a null argument as an empty
					// string.
					return String.Format(
						geocodeFormat,
						cityName,
						streetName,
						house,
						building,
						index
						);
				}
				catch(FormatException ex)
				{
					// A malformed custom format is logged with the format text and the method
					// falls through to the localized formats instead of propagating the exception.
					log.Error(geocodeFormat, ex);
				}
			}
			// The fallback never uses the index, and a whitespace-only building counts as absent,
			// so the shorter three-part format is chosen.
			return String.IsNullOrWhiteSpace(building)
				? String.Format(
					DeliveryRestrictionsLocalResources.DeliveryRegionsMapAddressWithoutBuildingGeocodingFormat,
					cityName,
					streetName,
					house)
				: String.Format(
					DeliveryRestrictionsLocalResources.DeliveryRegionsMapAddressWithBuildingGeocodingFormat,
					cityName,
					streetName,
					house,
					building);
		}

		//Проверить возможность добавить заказ с указанными ограничениями
		[NotNull]
		internal CheckConditionResult CheckIfDeliveryAllowed([NotNull] DeliveryCheckRestrictionsRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			var result = CheckIfDeliveryAllowedInternal(request);
			// The hash is taken from the request after the check and stored on the result, tying
			// the answer to the exact input that produced it.
			result.DeliveryRestrictionsRequestHash = request.CalculateHash();

			return result;
		}

		//Признак активации сервиса
		internal bool IsExternalAssignationEnabled()
		{
			// Only a successful answer is cached; a connection failure returns false without
			// caching, so the next call asks the service again. Other exceptions propagate.
			if(isExternalAssignationEnabled != null)
			{
				return isExternalAssignationEnabled.Value;
			}
			try
			{
				isExternalAssignationEnabled = deliveryExternalAssignationService.IsEnabled();
				return isExternalAssignationEnabled.Value;
			}
			catch (ServiceConnectionException ex)
			{
				log.Debug("Couldn't get whether delivery assignation service is available: " + ex);
			}
			return false;
		}

		//Фильтр отсеивающий экземпляры IDeliveryRestrictionItem недоступные для указанного терминала
		internal IEnumerable<IDeliveryRestrictionItem> Restrict(Guid departmentId, Guid? deliveryTerminalId, [NotNull] IEnumerable<IDeliveryRestrictionItem> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			// The filter is lazy: each enumeration calls every item's own Restrict again with the
			// given department and terminal.
			return items.Where(i => i.Restrict(departmentId, deliveryTerminalId));
		}

		//Получить список ограничений разрешённых для определённого терминала
		[NotNull]
		internal DeliveryRestrictionsResponse GetAllowedRestrictions([NotNull] DeliveryRestrictionsRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			var deliveryRestrictions = request.DeliveryRestrictions;
			if (deliveryRestrictions == null)
			{
				// With no restrictions loaded, a configured replication yields a user-facing
				// rejection; without replication, a missing set is treated as a fault and thrown.
				if (request.IsReplicationConfigured)
				{
					return DeliveryRestrictionsResponse.Reject(DeliveryRestrictionsLocalResources.MakeReplicationForGettingDeliveryRestrictions);
				}

				//Значит все ограничения были удалены с сервера, скорее всего была ошибка.
				throw new NullReferenceException("Delivery restrictions is required.");
			}

			// External assignation overrides everything below, including zone validation and the
			// common sum and date checks.
			if (deliveryRestrictions.UseExternalAssignationService)
			{
				return GetAllowedRestrictionsExternally(request);
			}

			if (deliveryRestrictions.ZonesMode != DeliveryRestrictionsMode.DO_NOT_USE)
			{
				// All returns true on an empty list, so an empty restriction list also throws here
				// when zones are in use.
				if (deliveryRestrictions.Restrictions.All(r => string.IsNullOrEmpty(r.Zone)))
				{
					throw new BrarovoException("Cannot find deliveryTerminal by address - restrictions list is empty or all items have empty zone");
				}
			}

			// The whole restriction set is checked with the default duration before any address
			// lookup, so a too-small sum rejects without a geocoding call.
			var commonRestrictionCheck = CheckCommonRestrictions(request);
			if (!commonRestrictionCheck.Allow)
			{
				return DeliveryRestrictionsResponse.Reject(commonRestrictionCheck.Error, location: commonRestrictionCheck.Location);
			}

			var allowedRestrictionsResult = GetAllowedRestrictionsInternal(request);
			// A geocoding failure rejects only when RejectOnGeocodingError is set; otherwise
			// processing continues and usually ends in the final rejection, because nothing was
			// found.
			if (allowedRestrictionsResult.GeocodeServiceError && deliveryRestrictions.RejectOnGeocodingError)
			{
				return DeliveryRestrictionsResponse.Reject(
					string.Format(DeliveryRestrictionsLocalResources.GeocodingError, request.DeliveryAddress),
					location: allowedRestrictionsResult.Location);
			}

			if (allowedRestrictionsResult.AddressNotFoundError)
			{
				return DeliveryRestrictionsResponse.Reject(
					string.Format(DeliveryRestrictionsLocalResources.AddressIsIncorrect, request.DeliveryAddress),
					location: allowedRestrictionsResult.Location);
			}

			if (allowedRestrictionsResult.Found.Any())
			{
				// Items are sorted by ascending Priority, and each gets its own duration, e.g. the
				// item's 60 minutes rather than the default 90 unless UseSameDeliveryDuration is
				// set.
				return DeliveryRestrictionsResponse.Allow(
					allowedRestrictionsResult.Found.OrderBy(x => x.Priority).Select(x => new AllowedItemWithDuration(x.DeliveryTerminalId, x.DepartmentId, CalculateDeliveryDuration(request, x), x.Priority)).ToArray(),
					allowedRestrictionsResult.Location);
			}
			// An empty result gets a connection-lost message when the geocoder could not be
			// reached, otherwise a terminal-not-found message.
			return DeliveryRestrictionsResponse.Reject(
				allowedRestrictionsResult.ConnectionError
					? DeliveryRestrictionsLocalResources.CommunicationWithServerLostAttention
					: DeliveryRestrictionsLocalResources.CannotFindDeliveryTerminalByDeliveryZone,
				location: allowedRestrictionsResult.Location);
		}

		//Проверить попадает ли номер дома в диапазон
		internal bool HousesRangeIncludes(
			HousesRangeType type,
			[NotNull] IEnumerable<string> specificNumbers,
			bool isUnlimitedRange,
			int startingNumber,
			int maxNumber,
			[NotNull] string houseNumber)
		{
			if (specificNumbers == null) throw new ArgumentNullException("specificNumbers");
			if (houseNumber == null) throw new ArgumentNullException("houseNumber");

			// Specific numbers match only by exact, case-sensitive string equality, so "12A" does
			// not match "12a" or "12".
			if (type == HousesRangeType.SPECIFIC_NUMBERS)
			{
				return specificNumbers.Any(sn => sn.Equals(houseNumber));
			}
			// ALL with an unlimited range accepts any house string, even one without digits.
			if (type == HousesRangeType.ALL && isUnlimitedRange)
			{
				return true;
			}
			// Only the leading digits count: "15/2" gives 15, "12A" gives 12, and "A12" gives an
			// empty string, which fails to parse.
			var currentHousesNumberDigits = new string(houseNumber.TakeWhile(char.IsDigit).ToArray());
			int currentHouseNumber;
			// An empty prefix or one too long for int fails TryParse, and the house is then
			// outside every remaining range type.
			if (!int.TryParse(currentHousesNumberDigits, out currentHouseNumber))
			{
				return false;
			}
			if (!isUnlimitedRange)
			{
				// Bounds are inclusive: with range 10..20, house 10 and house 20 match, 21 does
				// not.
				if (currentHouseNumber < startingNumber || currentHouseNumber > maxNumber)
				{
					return false;
				}
			}
			if (type == HousesRangeType.EVEN)
			{
				return currentHouseNumber % 2 == 0;
			}
			// ODD needs an odd number; ALL with a limited range reaches here and accepts any
			// number already inside the bounds.
			return type != HousesRangeType.ODD || currentHouseNumber % 2 == 1;
		}

		//Вычислить длительность доставки для определённого allowedItem
		long CalculateDeliveryDuration([NotNull] DeliveryRestrictionsRequest request, [CanBeNull] IDeliveryRestrictionItem allowedItem)
		{
			// An explicit override wins over all settings and is returned even when no
			// restrictions are loaded.
			if (request.OverrideTerminalDeliveryDurationInMinutes != null)
			{
				return request.OverrideTerminalDeliveryDurationInMinutes.Value;
			}
			if (request.DeliveryRestrictions == null)
			{
				throw new ArgumentNullException("DeliveryRestrictions");
			}
			// Pickup orders always use the fixed self-service duration, whatever item is given.
			if (!request.IsCourierDelivery)
			{
				return request.SelfServiceDeliveryDuration;
			}
			// A null item or UseSameDeliveryDuration selects the default: item 60 and default 90
			// give 60, but 90 when the flag is set.
			return allowedItem != null && !request.DeliveryRestrictions.UseSameDeliveryDuration
				? allowedItem.DeliveryDurationInMinutes
				: request.DeliveryRestrictions.DefaultDeliveryDurationInMinutes;
		}

		//Проверить возможность создания доставки с помощью зон ограничений
		[NotNull]
		CheckConditionResult CheckDeliveryByZones([NotNull] DeliveryCheckRestrictionsRequest request, [CanBeNull] FindRestrictionItemsByAddressResult foundRestrictions)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			var restrictionItemsList = new List<IDeliveryRestrictionItem>();
			OrderLocation location = null;
			if (request.IsCourierDelivery)
			{
				// Courier delivery needs the address lookup result; pickup ignores it.
				if (foundRestrictions == null)
				{
					throw new ArgumentNullException("foundRestrictions");
				}
				location = foundRestrictions.Location;
				var duration = CalculateDeliveryDuration(request, null);
				if (foundRestrictions.GeocodeServiceError)
				{
					// On a geocoding error the order is allowed with the default duration and no
					// terminal unless the settings demand rejection.
					return request.DeliveryRestrictions?.RejectOnGeocodingError == true
						? CheckConditionResult.Reject(string.Format(DeliveryRestrictionsLocalResources.GeocodingError, request.DeliveryAddress), duration)
						: CheckConditionResult.CreateAllow(duration);
				}

				if (!foundRestrictions.Found.Any())
				{
					var message = string.Format(DeliveryRestrictionsLocalResources.AddressIsNotCoveredByZone, request.DeliveryAddress);
					// An uncovered address gets the extra delivery-cost note when
					// AppendDeliveryCostMessage's conditions hold, and keeps the geocoded location
					// for the caller.
					message = AppendDeliveryCostMessage(request, message);
					var rejectResult = CheckConditionResult.Reject(message, duration);
					rejectResult.Location = foundRestrictions.Location;
					return rejectResult;
				}
				// Address-matched items are narrowed further to the requested department and
				// terminal before the suitability check.
				restrictionItemsList.AddRange(Restrict(request.DepartmentId, request.DeliveryTerminalId, foundRestrictions.Found));
			}
			else
			{
				if (request.DeliveryRestrictions != null)
				{
					// Pickup skips address matching and considers every item allowed for the
					// department and terminal.
					restrictionItemsList.AddRange(Restrict(request.DepartmentId, request.DeliveryTerminalId, request.DeliveryRestrictions.Restrictions));
				}
			}
			var checkConditionResult = CheckSuitableRestrictions(request, restrictionItemsList);
			// The location is set even on allow or reject results from the suitability check; for
			// pickup it stays null.
			checkConditionResult.Location = location;
			return checkConditionResult;
		}

		//Проверить наличие подходящего склада
		[NotNull]
		CheckConditionResult CheckSuitableRestrictions([NotNull] DeliveryCheckRestrictionsRequest request, [NotNull] ICollection<IDeliveryRestrictionItem> allowed)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			if (allowed == null)
			{
				throw new ArgumentNullException("allowed");
			}

			// With exactly one candidate its own rejection reason is returned; with several,
			// failing items are skipped and only the generic message is given at the end.
			var singleAllowed = allowed.Count == 1;

			// The first item by ascending Priority that passes both the date and minimum-sum
			// checks wins.
			foreach (var restrictionItem in allowed.OrderBy(ri => ri.Priority))
			{
				var itemDurationInMinutes = CalculateDeliveryDuration(request, restrictionItem);
				if (request.DeliveryRestrictions != null)
				{
					var datesValidationResult = validator.FitToDate(request.DeliveryRestrictions, restrictionItem, request.DeliveryDate, itemDurationInMinutes);
					if (!datesValidationResult.Allow)
					{
						if (singleAllowed)
						{
							return datesValidationResult;
						}
						continue;
					}
				}

				if (request.DeliveryRestrictions == null)
				{
					// Without restriction settings the first item by priority is allowed without
					// date or sum checks.
					return CheckConditionResult.CreateAllow(restrictionItem, itemDurationInMinutes);
				}

				var checkConditionResult = validator.CheckMinSum(request.DeliveryRestrictions, restrictionItem, request.DeliverySum, request.IsCourierDelivery, itemDurationInMinutes);
				if (checkConditionResult.Allow)
				{
					return CheckConditionResult.CreateAllow(restrictionItem, itemDurationInMinutes);
				}

				if (singleAllowed)
				{
					return checkConditionResult;
				}
			}

			// Reached when the list is empty or every candidate failed; the duration is the
			// default, since no item was chosen.
			return CheckConditionResult.Reject(
				AppendDeliveryCostMessage(request, DeliveryRestrictionsLocalResources.CannotFindSuitableDeliveryTerminal),
				CalculateDeliveryDuration(request, null));
		}

		//Проверить ограничения по минимальной сумме и по датам
		[NotNull]
		CheckConditionResult CheckCommonRestrictions([NotNull] DeliveryRestrictionsRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			var restrictions = request.DeliveryRestrictions ?? throw new ArgumentNullException("DeliveryRestrictions");
			var duration = CalculateDeliveryDuration(request, null);

			// A null item makes the validator check the set-wide limits; the sum check runs first,
			// and its failure is returned without the date check.
			var checkMinSumResult = validator.CheckMinSum(restrictions, null, request.DeliverySum, request.IsCourierDelivery, duration);
			if (!checkMinSumResult.Allow)
			{
				return checkMinSumResult;
			}
			return validator.FitToDate(restrictions, null, request.DeliveryDate, duration);
		}

		//Получить подходящий ограничения для определённого адреса
		[NotNull]
		FindRestrictionItemsByAddressResult GetAllowedRestrictionsInternal([NotNull] DeliveryRestrictionsRequest request)
		{
			if (request == null) throw new ArgumentNullException("request");

			var restrictions = request.DeliveryRestrictions ?? throw new ArgumentNullException("DeliveryRestrictions");
			FindRestrictionItemsByAddressResult result;

			// Address lookup happens only for courier delivery when at least one item has a zone;
			// otherwise every item is checked on date and sum alone.
			if (request.IsCourierDelivery && restrictions.Restrictions.Any(r => !string.IsNullOrEmpty(r.Zone)))
			{
				FindRestrictionItemsByAddressResult resultByAddress = GetRestrictions(request, restrictions);

				// Error flags and location are copied, but found items are not: each is added back
				// only if it passes both checks with its own duration.
				result = new FindRestrictionItemsByAddressResult(
					resultByAddress.GeocodeServiceError,
					resultByAddress.ConnectionError,
					resultByAddress.AddressNotFoundError)
				{
					Location = resultByAddress.Location
				};

				foreach (var item in resultByAddress.Found)
				{
					var duration = CalculateDeliveryDuration(request, item);
					var fitByDateValidation = validator.FitToDate(restrictions, item, request.DeliveryDate, duration);
					var fitBySumValidation = validator.CheckMinSum(restrictions, item, request.DeliverySum, request.IsCourierDelivery, duration);
					if (fitBySumValidation.Allow && fitByDateValidation.Allow)
					{
						result.Found.Add(item);
					}
				}
			}
			else
			{
				// Without an address lookup no error flags are set and Location stays null.
				result = new FindRestrictionItemsByAddressResult();
				foreach (var item in restrictions.Restrictions)
				{
					var duration = CalculateDeliveryDuration(request, item);
					var fitByDateValidation = validator.FitToDate(restrictions, item, request.DeliveryDate, duration);
					var fitBySumValidation = validator.CheckMinSum(restrictions, item, request.DeliverySum, request.IsCourierDelivery, duration);
					if (fitBySumValidation.Allow && fitByDateValidation.Allow)
					{
						result.Found.Add(item);
					}
				}
			}
			return result;
		}

		//Получить ограничения по адресу
		[NotNull]
		FindRestrictionItemsByAddressResult GetRestrictions([NotNull] DeliveryRestrictionsRequest request, [NotNull] IDeliveryRestrictions deliveryRestrictions)
		{
			IEnumerable<IDeliveryRestrictionItem> restrictions = GetRestrictionsByAddress(deliveryRestrictions, request.DeliveryAddress);
			// A null result means the address cannot be matched locally, so the geocoding service
			// decides.
			if (restrictions != null)
			{
				// Local matches carry no coordinates, so Location is null.
				return new FindRestrictionItemsByAddressResult(restrictions, null);
			}
			return GetRestrictionsForMap(request, deliveryRestrictions);
		}

		//Получить ограничения по адресу
		[CanBeNull]
		IEnumerable<IDeliveryRestrictionItem> GetRestrictionsByAddress([NotNull] IDeliveryRestrictions deliveryRestrictions, [CanBeNull] AssignationAddress address)
		{
			//Не используем зоны
			if (deliveryRestrictions.ZonesMode == DeliveryRestrictionsMode.DO_NOT_USE)
			{
				// When zones are unused, every item matches any address, including a null one.
				return deliveryRestrictions.Restrictions.ToList();
			}
			//Используем зоны определённые пользователем вручную
			if (deliveryRestrictions.ZonesMode == DeliveryRestrictionsMode.MANUALLY_DEFINED && address != null)
			{
				// A zone matches when any of its addresses has the same street id, an equal index
				// or a blank one on either side, and a house range that includes the house.
				var zones = deliveryRestrictions.DeliveryZones.Where(
					dz => dz.Addresses.Any(
						a =>
						{
							var housesRange = a.Houses;
							return
								a.StreetId == address.StreetId && (
									string.IsNullOrWhiteSpace(a.Index)
									|| string.IsNullOrWhiteSpace(address.Index)
									|| a.Index == address.Index) &&
								HousesRangeIncludes(
									housesRange.Type,
									housesRange.SpecificNumbers,
									housesRange.IsUnlimitedRange,
									housesRange.StartingNumber,
									housesRange.MaxNumber,
									address.House ?? string.Empty);
						})).Select(dz => dz.Name).ToArray();

				// Items are selected by zone name, so an item whose zone no matched zone carries
				// is dropped.
				return deliveryRestrictions.Restrictions.Where(r => zones.Contains(r.Zone)).ToArray();
			}
			// Other zone modes, or manual zones without a structured address, fall back to
			// geocoding.
			return null;
		}

		//Получить ограничения по адресу используя карту доставки
		[NotNull]
		FindRestrictionItemsByAddressResult GetRestrictionsForMap(
			[NotNull] DeliveryRestrictionsRequest request,
			[NotNull] IDeliveryRestrictions deliveryRestrictions)
		{
			DeliveryGeocodeResponse geocodeResult;
			try
			{
				// The raw address text is sent with the order coordinates, if any, converted to
				// decimal, plus the delivery and order ids.
				geocodeResult = deliveryOrderGeocodeService.FindDeliveryZones(
					request.DeliveryAddress?.Raw,
					request.OrderLocation == null
						? null
						: new DeliveryZonePoint(
							Convert.ToDecimal(request.OrderLocation.Latitude),
							Convert.ToDecimal(request.OrderLocation.Longitude)),
					request.DeliveryId,
					request.OrderId);
			}
			catch (ServiceConnectionException)
			{
				// A lost connection is reported through the flag alone, with no logging and no
				// location.
				return new FindRestrictionItemsByAddressResult(
					geocodeServiceError: false,
					connectionError: true,
					addressNotFoundError: false);
			}
			catch (ServiceException ex)
			{
				// Other service failures are logged in full and reported as geocoding errors.
				log.Error(ex.ToString());
				return new FindRestrictionItemsByAddressResult(
					geocodeServiceError: true,
					connectionError: false,
					addressNotFoundError: false);
			}
			// Errors reported by the geocoder itself keep its flags and carry no items or
			// location.
			if (geocodeResult.Error || geocodeResult.AddressNotFoundError)
			{
				return new FindRestrictionItemsByAddressResult(geocodeResult.Error, false, geocodeResult.AddressNotFoundError);
			}
			// Returned zones are mapped to items by the validator; a location is built only when
			// latitude is present, and a missing longitude then becomes 0.
			return new FindRestrictionItemsByAddressResult(
				validator.FindItemsByZones(deliveryRestrictions, geocodeResult.Zones),
				!geocodeResult.Latitude.HasValue
					? null
					: new OrderLocation(
						Convert.ToDouble(geocodeResult.Latitude.GetValueOrDefault()),
						Convert.ToDouble(geocodeResult.Longitude.GetValueOrDefault())));
		}

		//Уточнить сообщение о недоступности склада, если необходимо указать о возможности добавить стоимость доставки
		[NotNull]
		string AppendDeliveryCostMessage(
			[NotNull] DeliveryCheckRestrictionsRequest request,
			[NotNull] string errorMessage
			)
		{
			if (request == null) throw new ArgumentNullException("request");
			if (errorMessage == null) throw new ArgumentNullException("errorMessage");

			var restrictions = request.DeliveryRestrictions;
			// The delivery-cost note is added only for courier orders whose settings add a service
			// cost without using one shared service product.
			if (restrictions != null &&
				restrictions.AddDeliveryServiceCost &&
				!restrictions.UseSameDeliveryServiceProduct &&
				request.IsCourierDelivery
				)
			{
				// The note follows a period and a line break after the original message.
				errorMessage += "." + Environment.NewLine + DeliveryRestrictionsLocalResources.DeliveryCostCannotBeApplied;
			}
			return errorMessage;
		}

		#region External assignation service methods

		//Получить список ограничений разрешённых для определённого терминала используя данные с внешнего сервиса
		[NotNull]
		DeliveryRestrictionsResponse GetAllowedRestrictionsExternally([NotNull] DeliveryRestrictionsRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			// The lookup request is marked as not verifying and carries no terminal id, so the
			// service picks the terminal itself.
			AssignationRequest assignationRequest = ConvertRequest(request, false);

			AssignationResponse response;
			try
			{
				response = deliveryExternalAssignationService.AssignDeliveryToTerminal(assignationRequest);
			}
			catch (ServiceConnectionException)
			{
				// Unlike the verification path, service failures here reject the order.
				return DeliveryRestrictionsResponse.Reject(DeliveryRestrictionsLocalResources.CommunicationWithServerLostAttention);
			}
			catch (ServiceException)
			{
				return DeliveryRestrictionsResponse.Reject(
					DeliveryRestrictionsLocalResources.DeliveryExternalAssignationServiceError);
			}

			// A response without a terminal is forced to a rejection, with a default cause when
			// the service gave none.
			if (!response.DeliveryTerminalId.HasValue)
			{
				response.IsAllowed = false;
				if (string.IsNullOrEmpty(response.RejectCause))
				{
					response.RejectCause = DeliveryRestrictionsLocalResources.CannotFindDeliveryTerminalByDeliveryZone;
				}
			}
			// Coordinates are always taken from the response, even on rejection.
			OrderLocation restrictionsResponseLocation = new OrderLocation(Convert.ToDouble(response.Latitude),
				Convert.ToDouble(response.Longitude));

			if (response.IsAllowed)
			{
				List<AllowedItemWithDuration> items = new List<AllowedItemWithDuration>();
				// The single allowed item has no department and priority 0, and uses the service's
				// duration.
				items.Add(new AllowedItemWithDuration(response.DeliveryTerminalId, null,
					response.DeliveryDurationInMinutes, 0));
				return DeliveryRestrictionsResponse.Allow(items, restrictionsResponseLocation);
			}
			// The rejection text puts the generic message before the service's cause on a new
			// line, and passes the address id on.
			return DeliveryRestrictionsResponse.Reject(
				DeliveryRestrictionsLocalResources.CannotFindDeliveryTerminalByDeliveryZone + Environment.NewLine + response.RejectCause,
				response.AddressId,
				restrictionsResponseLocation);
		}

		//Выполнить проверку используя данные с внешнего сервиса
		[NotNull]
		CheckConditionResult CheckRestrictionsExternally([NotNull] DeliveryCheckRestrictionsRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			// Verification sends the chosen terminal so the service can confirm it.
			AssignationRequest assignationRequest = ConvertRequest(request, true);
			// With no terminal chosen there is nothing to verify, so the order is allowed with the
			// default duration and the service is not called.
			if (!assignationRequest.SelectedDeliveryTerminalId.HasValue)
			{
				return CheckConditionResult.CreateAllow(CalculateDeliveryDuration(request, null));
			}
			
			AssignationResponse response;
			try
			{
				response = deliveryExternalAssignationService.AssignDeliveryToTerminal(assignationRequest);
			}
			catch (ServiceConnectionException)
			{
				// Service failures do not block the order: it is allowed with the default duration
				// and a warning message.
				return
					CheckConditionResult.CreateAllow(CalculateDeliveryDuration(request, null),
						DeliveryRestrictionsLocalResources.CommunicationWithServerLostAttention);
			}
			catch (ServiceException)
			{
				return
					CheckConditionResult.CreateAllow(CalculateDeliveryDuration(request, null),
						DeliveryRestrictionsLocalResources.DeliveryExternalAssignationServiceError);
			}
			OrderLocation checkConditionResultLocation = new OrderLocation(Convert.ToDouble(response.Latitude),
				Convert.ToDouble(response.Longitude));

			if (response.IsAllowed)
			{
				// The service's terminal, duration, address id and coordinates are used as
				// returned.
				return CheckConditionResult.CreateAllow(response.DeliveryTerminalId, response.DeliveryDurationInMinutes, response.AddressId, checkConditionResultLocation);
			}
			return CheckConditionResult.Reject(response.RejectCause, response.DeliveryDurationInMinutes, response.AddressId,
				checkConditionResultLocation);
		}

		/// <summary>
		/// Builds the request for the external service; only check requests carry a selected
		/// terminal, and forVerifying tells the service whether to confirm it or to choose one.
		/// </summary>
		[NotNull]
		AssignationRequest ConvertRequest([NotNull] DeliveryRestrictionsRequest request, bool forVerifying)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			Guid? deliveryTerminalId = null;
			DeliveryCheckRestrictionsRequest requestToCheck = request as DeliveryCheckRestrictionsRequest;
			if (requestToCheck != null)
			{
				deliveryTerminalId = requestToCheck.DeliveryTerminalId;
			}
			// The slash and colon separators are escaped so they stay literal under any culture.
			return new AssignationRequest(
				request.IsCourierDelivery,
				request.DeliveryDate.ToString(@"yyyy\/MM\/dd HH\:mm zzz"),
				request.DeliverySum,
				request.DiscountSum,
				forVerifying,
				request.DeliveryAddress,
				request.OrderItems,
				deliveryTerminalId);
		}

		#endregion

		//Проверить возможность добавить заказ с указанными ограничениями
		[NotNull]
		CheckConditionResult CheckIfDeliveryAllowedInternal([NotNull] DeliveryCheckRestrictionsRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			var restrictions = request.DeliveryRestrictions;
			// && binds tighter than ||: the order is allowed unchecked when restrictions are
			// missing under replication, or when checks are disabled.
			if (restrictions == null && request.IsReplicationConfigured || request.DisableCheckRestrictions)
			{
				var duration = CalculateDeliveryDuration(request, null);
				return CheckConditionResult.CreateAllow(duration);
			}
			if (restrictions == null)
			{
				throw new NullReferenceException("Delivery restrictions is required.");
			}

			// The external service replaces all local checks, including the common ones.
			if (restrictions.UseExternalAssignationService)
			{
				return CheckRestrictionsExternally(request);
			}

			var commonRestrictionCheck = CheckCommonRestrictions(request);
			if (!commonRestrictionCheck.Allow)
			{
				return commonRestrictionCheck;
			}

			// Only courier orders look up the address; pickup gets null and never hits the address
			// branches below.
			var foundRestrictions = request.IsCourierDelivery ? GetRestrictions(request, restrictions) : null;
			var connectionError = foundRestrictions != null && foundRestrictions.ConnectionError;
			// With no items configured, or when geocoding could not be reached, the order is
			// allowed with the default duration, and a connection loss adds a warning.
			if (!restrictions.Restrictions.Any() || connectionError)
			{
				var duration = CalculateDeliveryDuration(request, null);
				var checkConditionResult = CheckConditionResult.CreateAllow(
					duration,
					connectionError ? DeliveryRestrictionsLocalResources.CommunicationWithServerLostAttention : null);
				if (foundRestrictions != null)
				{
					checkConditionResult.Location = foundRestrictions.Location;
				}
				return checkConditionResult;
			}

			// An address the geocoder could not find rejects the order, with no location attached.
			if (foundRestrictions != null && foundRestrictions.AddressNotFoundError)
			{
				var duration = CalculateDeliveryDuration(request, null);
				return CheckConditionResult.Reject(
					String.Format(DeliveryRestrictionsLocalResources.AddressIsIncorrect, request.DeliveryAddress), duration);
			}

			// When no item has a zone, address matching is ignored and items are filtered only by
			// department and terminal.
			if (restrictions.Restrictions.All(r => string.IsNullOrEmpty(r.Zone)))
			{
				var resultItems = (Restrict(request.DepartmentId, request.DeliveryTerminalId, restrictions.Restrictions)).ToList();
				return CheckSuitableRestrictions(request, resultItems);
			}

			return CheckDeliveryByZones(request, foundRestrictions);
		}

		/// <summary>
		/// Holds one address lookup result: a list of found items that callers may fill, error
		/// flags fixed at construction, and a settable location.
		/// </summary>
		sealed class FindRestrictionItemsByAddressResult
		{
			//Найденные склады
			[NotNull]
			internal IList<IDeliveryRestrictionItem> Found
			{
				get { return found; }
			}

			//Признак ошибки на стороне сервиса определения координат
			internal bool GeocodeServiceError { get; }

			//Признак того, что адрес не найден
			internal bool AddressNotFoundError { get; }

			//Координаты
			[CanBeNull]
			internal OrderLocation Location { get; set; }

			//Признак ошибки соединения
			internal bool ConnectionError { get; }

			#region Constructors

			//Конструктор
			internal FindRestrictionItemsByAddressResult(IEnumerable<IDeliveryRestrictionItem> items, [CanBeNull] OrderLocation orderLocation)
			{
				// List.AddRange throws on a null sequence, so callers pass an empty one instead.
				found.AddRange(items);
				Location = orderLocation;
			}

			//Конструктор
			internal FindRestrictionItemsByAddressResult(bool geocodeServiceError, bool connectionError = false, bool addressNotFoundError = false)
			{
				// Results built here start with no found items and no location.
				GeocodeServiceError = geocodeServiceError;
				ConnectionError = connectionError;
				AddressNotFoundError = addressNotFoundError;
			}

			//Конструктор
			internal FindRestrictionItemsByAddressResult()
			{
			}

			#endregion

			//Найденные склады
			readonly List<IDeliveryRestrictionItem> found = new List<IDeliveryRestrictionItem>();
		}

	}
}
