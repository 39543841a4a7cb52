/*
 * Wraps a remote bonus-account and catalog HTTP API for a POS plugin. Each public method checks
 * its arguments locally, builds a dictionary of request parameters and hands it to one shared
 * request pipeline. A failed check never reaches the network: it comes back as an unsuccessful
 * ApiResult with status BadRequest and the same text in Error and ErrorMessage. Every POS method
 * except GetApiKey comes as a pair: an overload without a key checks the stored ApiKey and
 * forwards to an overload taking an explicit apiKey, which does the real checks. GET calls go
 * through GetInnerProcessorHttpRequest and the two save calls through
 * PostInnerProcessorHttpRequest. Both end in InnerProcessorHttpRequest, which sends through the
 * single WebQuery built in the constructor, logs the exchange and turns the reply or a caught
 * exception into an ApiResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using braratro.Ralbelix.Client.Api.Network.Http;
using braratro.Ralbelix.Client.Api.Properties;
using braratro.Ralbelix.Client.Api.WebApiClient.Dto.DeliveryModule.DeliverySaveCategory;
using braratro.Ralbelix.Client.Api.WebApiClient.Dto.GoodModule.GoodsSavePosition;
using braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule;
using Resto.Front.Api;
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient
{
	/// <summary>
	/// Apart from the mutable ApiKey field, an instance keeps no state between calls. Each request
	/// is built from scratch out of its arguments and sent through the same _webQuery object.
	/// </summary>
	public class RalbelixPosWebApi
	{
		/// <summary>
		/// Built once in the constructor from RalbelixHost and never replaced, because it is
		/// readonly. Talking to another host means creating a new client instance.
		/// </summary>
		private readonly WebQuery _webQuery;

		public string CompanyName { get; }
		/// <summary>
		/// Copied from Settings.Default once, at construction. Changing the setting afterwards does
		/// not affect an existing instance, because _webQuery already holds the host string it was
		/// given.
		/// </summary>
		public string RalbelixHost { get; }

		/// <summary>
		/// A public field whose initializer runs before any constructor body, so it always starts
		/// with the settings value. The two-argument constructor then overwrites it. Every keyless
		/// overload reads the current value at call time, so assigning a new key to this field
		/// changes what later calls send.
		/// </summary>
		public string ApiKey = Settings.Default.ApiKey;

		public RalbelixPosWebApi(string companyName)
		{
			CompanyName = companyName;
			// Taken from settings even when the two-argument constructor is used. Only the key,
			// not the host, can be supplied by the caller.
			RalbelixHost = Settings.Default.RalbelixHost;
			// The host and the second argument are passed to WebQuery as given. Every request
			// method in this class reuses this one object.
			_webQuery = new WebQuery(RalbelixHost, 60000);
		}

		/// <param name="apiKey">Ключ доступа.</param>
		/// <param name="companyName">Название компании.</param>
		public RalbelixPosWebApi(string apiKey, string companyName) : this(companyName)
		{
			// Runs after this(companyName) has finished, so the explicit key replaces the settings
			// value. A null or empty key is stored as is, and every keyless overload then rejects
			// each call with a BadRequest result.
			ApiKey = apiKey;
		}

		#region Для подсистемы доставки
		/// <summary>
		/// Sends one category with a POST to delivery/saveCategory, with the whole request object
		/// as the body. NameRu is the only field checked locally; everything else is left to the
		/// server.
		/// </summary>
		public ApiResult<DtoResponseDeliverySaveCategory> DeliverySaveCategory(DtoRequestDeliverySaveCategory request)
		{
			// A null request becomes a BadRequest result instead of an exception, like every
			// argument failure in this class.
			if (request == null)
				return new ApiResult<DtoResponseDeliverySaveCategory>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"request\" can't be null.", ErrorMessage = "Argument \"request\" can't be null." };

			// Checked after the null test, so request.NameRu is never read from a null request.
			if (string.IsNullOrEmpty(request.NameRu))
				return new ApiResult<DtoResponseDeliverySaveCategory>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"request.NameRu\" can't be null or empty.", ErrorMessage = "Argument \"request.NameRu\" can't be null or empty." };

			// Uses the stored ApiKey field, because this method has no overload taking a key.
			// _apikey is the only parameter.
			var parameters = new Dictionary<string, string>
			{
				{ "_apikey", ApiKey },
			};

			// The generic arguments are the response type first and the body type second. Headers
			// are null here, as in every call in this class.
			return PostInnerProcessorHttpRequest<DtoResponseDeliverySaveCategory, DtoRequestDeliverySaveCategory>("delivery/saveCategory", parameters, null, request);
		}

		#endregion

		#region Для товаров

		/// <summary>
		/// Saves a whole batch of goods in one POST to goods/saveGoods, with the list itself as the
		/// body.
		/// </summary>
		public ApiResult<DtoResponseGoodsSavePosition> GoodsSavePosition(List<DtoRequestGoodsSavePosition> request)
		{
			// A null list is rejected before the loop, which would otherwise throw when
			// enumerating it.
			if (request == null)
				return new ApiResult<DtoResponseGoodsSavePosition>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"request\" can't be null.", ErrorMessage = "Argument \"request\" can't be null." };

			// Every item must pass both checks before anything is sent. The first item with a
			// missing Name or Code stops the call, so none of the batch is sent. Example: with
			// three items where the second has Code "", the Code error comes back and no request
			// is made. An empty list passes the loop and is sent unchanged.
			foreach (var good in request)
			{
				// Name is checked before Code, so an item missing both reports the Name error.
				if (string.IsNullOrEmpty(good.Name))
					return new ApiResult<DtoResponseGoodsSavePosition>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"request.Name\" can't be null or empty.", ErrorMessage = "Argument \"request.Name\" can't be null or empty." };
				if (string.IsNullOrEmpty(good.Code))
					return new ApiResult<DtoResponseGoodsSavePosition>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"request.Code\" can't be null or empty.", ErrorMessage = "Argument \"request.Code\" can't be null or empty." };
			}

			// The stored ApiKey is sent without an emptiness check of its own, so only the server
			// decides whether an empty key is accepted.
			var parameters = new Dictionary<string, string>
			{
				{ "_apikey", ApiKey },
			};

			// Same pipeline as the delivery save, with the list type as TBody.
			return PostInnerProcessorHttpRequest<DtoResponseGoodsSavePosition, List<DtoRequestGoodsSavePosition>>("goods/saveGoods", parameters, null, request);
		}

		#endregion

		#region Для POS-плагинов
		/// <summary>
		/// Exchanges an email and password for a key through GET rest/pos/getApiKey. It is the only
		/// POS method that neither reads ApiKey nor sends _apikey, so it can run before any key is
		/// known. The key it returns is not written into ApiKey; a caller must assign it or build a
		/// new client with the two-argument constructor.
		/// </summary>
		public ApiResult<DtoGetApiKey> GetApiKey(string email, string password)
		{
			// Email is checked before password, so a call missing both reports the email error.
			if (string.IsNullOrEmpty(email))
				return new ApiResult<DtoGetApiKey>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"email\" can't be null or empty.", ErrorMessage = "Argument \"email\" can't be null or empty." };
			if (string.IsNullOrEmpty(password))
				return new ApiResult<DtoGetApiKey>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"password\" can't be null or empty.", ErrorMessage = "Argument \"password\" can't be null or empty." };

			// These two entries are the whole parameter set; no _apikey is added.
			var parameters = new Dictionary<string, string>
			{
				{"email", email},
				{"password", password}
			};

			// Logs only the method name; this line does not write the credentials held in
			// parameters.
			PluginContext.Log.Info("Web request. Method (GetApiKey)");
			return GetInnerProcessorHttpRequest<DtoGetApiKey>("rest/pos/getApiKey", parameters, null);
		}

		/// <summary>
		/// Keyless overload: it fails fast on an empty stored key, logs, then calls the overload
		/// that takes an explicit key. That overload repeats the key check on the same value, so
		/// the second check cannot fail on this path.
		/// </summary>
		public ApiResult<DtoCheckPin> CheckPin(string pin)
		{
			// This message says Field, while the explicit overload reports the same problem as
			// Argument. That tells a caller which overload rejected the key.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoCheckPin>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (CheckPin) without ApiKey.");
			// A keyless call writes two log lines: the "without ApiKey" one here and the plain one
			// in the callee.
			return CheckPin(ApiKey, pin);
		}

		/// <summary>
		/// Проверка ПИН
		/// </summary>
		public ApiResult<DtoCheckPin> CheckPin(string apiKey, string pin)
		{
			// Key first, then pin. The first failing check decides the single error returned.
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoCheckPin>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"apiKey\" can't be null or empty.", ErrorMessage = "Argument \"apiKey\" can't be null or empty." };
			// Unlike most POS methods, pin is required on its own here, with no inn alternative.
			if (string.IsNullOrEmpty(pin))
				return new ApiResult<DtoCheckPin>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" must be set.", ErrorMessage = "Argument \"pin\" must be set." };
			// Both values are always present, so the parameter set is fixed at two entries.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"pin", pin}
			};
			PluginContext.Log.Info("Web request. Method (CheckPin).");
			// Every GET helper call passes null headers, and the parameters carry the key.
			return GetInnerProcessorHttpRequest<DtoCheckPin>("rest/pos/checkPin", parameters, null);
		}

		/// <summary>
		/// Получить список подарков
		/// </summary>
		public ApiResult<DtoGetPresents> GetPresents(string pin, string inn = null)
		{
			// Same keyless pattern as CheckPin. The optional inn is passed through unchanged,
			// including null.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGetPresents>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GetPresents) without ApiKey.");
			return GetPresents(ApiKey, pin, inn);
		}

		/// <summary>
		/// Получить список подарков
		/// </summary>
		public ApiResult<DtoGetPresents> GetPresents(string apiKey, string pin, string inn = null)
		{
			// The key is checked before pin and inn, so an empty key hides any problem with the
			// other two.
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGetPresents>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"apiKey\" can't be null or empty.", ErrorMessage = "Argument \"apiKey\" can't be null or empty." };
			// The single & evaluates both IsNullOrEmpty calls, which gives the same result as &&
			// because neither call has side effects. The call is rejected only when both are
			// missing: pin "" with inn null fails, while pin "1234" with inn null passes and only
			// pin is sent.
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGetPresents>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };
			// Only _apikey is fixed. pin and inn are added below only when they are non-empty, so
			// a blank value is never sent. The three keys are distinct, so Dictionary.Add cannot
			// throw a duplicate-key exception here.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey}
			};

			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}

			// Both pin and inn are sent when both are given; the server, not this code, decides
			// which one wins.
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (GetPresents).");
			// Returns whatever InnerProcessorHttpRequest builds, so transport and server errors
			// share the same ApiResult shape as the checks above.
			return GetInnerProcessorHttpRequest<DtoGetPresents>("rest/pos/getPresents", parameters, null);
		}

		/// <summary>
		/// Выдать подарок
		/// </summary>
		public ApiResult<DtoGiveOutGift> GiveOutGift(string phone, string pid, string pin, string inn = null)
		{
			// The keyless overload forwards phone, pid, pin and inn in the same order to the
			// explicit overload.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGiveOutGift>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GiveOutGift) without ApiKey.");
			return GiveOutGift(ApiKey, phone, pid, pin, inn);
		}

		/// <summary>
		/// Выдать подарок
		/// </summary>
		public ApiResult<DtoGiveOutGift> GiveOutGift(string apiKey, string phone, string pid, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGiveOutGift>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"apiKey\" can't be null or empty.", ErrorMessage = "Argument \"apiKey\" can't be null or empty." };
			// Checks run key, phone, pid, then the pin-or-inn rule. Only the first failure is
			// reported.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoGiveOutGift>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pid))
				return new ApiResult<DtoGiveOutGift>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pid\" can't be null or empty.", ErrorMessage = "Argument \"pid\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGiveOutGift>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };
			// phone and pid are always sent, and pin or inn are appended below as in GetPresents.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone},
				{"pid", pid}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (GiveOutGift).");
			// The endpoint is rest/pos/give, not a path matching the method name.
			return GetInnerProcessorHttpRequest<DtoGiveOutGift>("rest/pos/give", parameters, null);
		}

		/// <summary>
		/// Зачисление бонусов (Накопить бонусы)
		/// </summary>
		public ApiResult<DtoCharge> Charge(float amount, string phone, string pin, string inn = null)
		{
			// Same keyless pattern. Note that amount comes before phone in this signature.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (Charge) without ApiKey.");
			return Charge(ApiKey, amount, phone, pin, inn);
		}

		/// <summary>
		/// Зачисление бонусов (Накопить бонусы)
		/// </summary>
		public ApiResult<DtoCharge> Charge(string apiKey, float amount, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"apiKey\" can't be null or empty.", ErrorMessage = "Argument \"apiKey\" can't be null or empty." };
			// Rejects zero and every negative value, for example 0f or -5f. Any positive float,
			// however small (such as 0.01f), passes, and there is no upper limit.
			if (amount <= 0)
				return new ApiResult<DtoCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			// phone is checked after amount here, so a call with both amount 0 and an empty phone
			// reports the amount error.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The amount is formatted with the invariant culture, so 12.5f is sent as "12.5" and
			// never as "12,5" under a culture that uses a comma as decimal separator. The server
			// therefore sees the same format on every workstation.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (Charge).");
			// A plain charge. AddPointsReturnCoins hits the same endpoint with one extra
			// parameter.
			return GetInnerProcessorHttpRequest<DtoCharge>("rest/pos/charge", parameters, null);
		}

		/// <summary>
		/// Зачисление бонусов (Накопить бонусы) с возвратом количества бонусов
		/// </summary>
		public ApiResult<DtoAddPointsReturnCoins> AddPointsReturnCoins(float amount, string phone, string pin, string inn = null)
		{
			// Same keyless pattern as Charge, with the same argument order.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoAddPointsReturnCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (AddPointsReturnCoins) without ApiKey.");
			return AddPointsReturnCoins(ApiKey, amount, phone, pin, inn);
		}

		/// <summary>
		/// Зачисление бонусов (Накопить бонусы) с возвратом количества бонусов
		/// </summary>
		public ApiResult<DtoAddPointsReturnCoins> AddPointsReturnCoins(string apiKey, float amount, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoAddPointsReturnCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"apiKey\" can't be null or empty.", ErrorMessage = "Argument \"apiKey\" can't be null or empty." };
			// The same checks in the same order as Charge, so the two methods reject exactly the
			// same inputs.
			if (amount <= 0)
				return new ApiResult<DtoAddPointsReturnCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoAddPointsReturnCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoAddPointsReturnCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };
			// returnCoins is always "1" here. It is the only parameter that differs from Charge.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"phone", phone},
				{"returnCoins", "1"}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (AddPointsReturnCoins).");
			// Same rest/pos/charge endpoint as Charge, but the reply is deserialized as
			// DtoAddPointsReturnCoins instead of DtoCharge.
			return GetInnerProcessorHttpRequest<DtoAddPointsReturnCoins>("rest/pos/charge", parameters, null);
		}

		/// <summary>
		/// Найти клиента
		/// </summary>
		public ApiResult<DtoFindClient> FindClient(string phone, string pin, string inn = null)
		{
			// Same keyless pattern. There is no amount in this method.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoFindClient>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (FindClient) without ApiKey.");
			return FindClient(ApiKey, phone, pin, inn);
		}

		/// <summary>
		/// Найти клиента
		/// </summary>
		public ApiResult<DtoFindClient> FindClient(string apiKey, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoFindClient>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"apiKey\" can't be null or empty.", ErrorMessage = "Argument \"apiKey\" can't be null or empty." };
			// phone is mandatory; pin or inn must also be present. Both rules must hold before
			// anything is sent.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoFindClient>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoFindClient>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };
			// phone is always sent, with the identifiers appended below when present.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (FindClient).");
			// A lookup call. The result's payload is null whenever the helper reports a failure.
			return GetInnerProcessorHttpRequest<DtoFindClient>("rest/pos/findClient", parameters, null);
		}

		/// <summary>
		/// Оплата бонусами
		/// </summary>
		public ApiResult<DtoPayWithCoins> PayWithCoins(string phone, float amount, string pin, string inn = null)
		{
			// The keyless overload takes phone before amount, the reverse of Charge. Positional
			// callers must follow this order.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoPayWithCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (PayWithCoins) without ApiKey.");
			return PayWithCoins(ApiKey, phone, amount, pin, inn);
		}

		/// <summary>
		/// Оплата бонусами
		/// </summary>
		public ApiResult<DtoPayWithCoins> PayWithCoins(string apiKey, string phone, float amount, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoPayWithCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"apiKey\" can't be null or empty.", ErrorMessage = "Argument \"apiKey\" can't be null or empty." };
			// Here phone is checked before amount, unlike Charge. A call with an empty phone and
			// amount 0 reports the phone error.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoPayWithCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			// Same positive-amount rule as the other money calls: 0 and negatives are rejected.
			if (amount <= 0)
				return new ApiResult<DtoPayWithCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoPayWithCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The amount is formatted invariantly, as in Charge, so the decimal point is always a
			// dot.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}

			PluginContext.Log.Info("Web request. Method (PayWithCoins).");
			// The endpoint is rest/pos/payWithCoins; the response type is DtoPayWithCoins.
			return GetInnerProcessorHttpRequest<DtoPayWithCoins>("rest/pos/payWithCoins", parameters, null);
		}

		/// <summary>
		/// Расчитать параметры транзакции
		/// </summary>
		public ApiResult<DtoCalculateCharge> CalculateCharge(float amount, string phone, string pin, string inn = null)
		{
			// Same keyless pattern and argument order as Charge.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoCalculateCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (CalculateCharge) without ApiKey.");
			return CalculateCharge(ApiKey, amount, phone, pin, inn);
		}

		/// <summary>
		/// Расчитать параметры транзакции
		/// </summary>
		public ApiResult<DtoCalculateCharge> CalculateCharge(string apiKey, float amount, string phone, string pin, string inn = null)
		{
			// The error text here reads Field "apiKey". Callers matching on message text should
			// expect that wording in this and the later explicit overloads.
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoCalculateCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// Amount is checked before phone, as in Charge.
			if (amount <= 0)
				return new ApiResult<DtoCalculateCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoCalculateCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoCalculateCharge>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };
			// The parameter set is identical to Charge's; only the endpoint and the response type
			// differ.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}

			PluginContext.Log.Info("Web request. Method (CalculateCharge).");
			// Sends to rest/pos/calculateCharge. Whether the server changes any balance for this
			// call is not visible here.
			return GetInnerProcessorHttpRequest<DtoCalculateCharge>("rest/pos/calculateCharge", parameters, null);
		}

		/// <summary>
		/// Добавить бонусы
		/// </summary>
		public ApiResult<DtoSetCoins> SetCoins(float amount, string phone, string pin, string inn = null)
		{
			// Same keyless pattern and argument order as Charge.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoSetCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (SetCoins) without ApiKey.");
			return SetCoins(ApiKey, amount, phone, pin, inn);
		}

		/// <summary>
		/// Добавить бонусы
		/// </summary>
		public ApiResult<DtoSetCoins> SetCoins(string apiKey, float amount, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoSetCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// The same positive-amount rule; there is no separate check against a current balance
			// on this side.
			if (amount <= 0)
				return new ApiResult<DtoSetCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoSetCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoSetCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The same three fixed parameters as Charge, with the amount formatted invariantly.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (SetCoins).");
			// Sent to rest/pos/setCoins and deserialized as DtoSetCoins.
			return GetInnerProcessorHttpRequest<DtoSetCoins>("rest/pos/setCoins", parameters, null);
		}

		/// <summary>
		/// Списать бонусы
		/// </summary>
		public ApiResult<DtoWithdrawCoins> WithdrawCoins(float amount, string phone, string pin, string inn = null)
		{
			// Same keyless pattern and argument order as Charge.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoWithdrawCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (WithdrawCoins) without ApiKey.");
			return WithdrawCoins(ApiKey, amount, phone, pin, inn);
		}

		/// <summary>
		/// Списать бонусы
		/// </summary>
		public ApiResult<DtoWithdrawCoins> WithdrawCoins(string apiKey, float amount, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoWithdrawCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// Amount is checked before phone. A withdrawal of 0 or less never leaves the client.
			if (amount <= 0)
				return new ApiResult<DtoWithdrawCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoWithdrawCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoWithdrawCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The amount is sent as a positive number. Any sign handling is left to the server.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (WithdrawCoins).");
			// Sent to rest/pos/withdrawCoins.
			return GetInnerProcessorHttpRequest<DtoWithdrawCoins>("rest/pos/withdrawCoins", parameters, null);
		}

		/// <summary>
		/// Заморозка бонусов
		/// </summary>
		public ApiResult<DtoHoldCoins> HoldCoins(float amount, string phone, string pin, string inn = null)
		{
			// Same keyless pattern and argument order as Charge.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoHoldCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (HoldCoins) without ApiKey.");
			return HoldCoins(ApiKey, amount, phone, pin, inn);
		}

		/// <summary>
		/// Заморозка бонусов
		/// </summary>
		public ApiResult<DtoHoldCoins> HoldCoins(string apiKey, float amount, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoHoldCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// The same positive-amount rule as the other money calls.
			if (amount <= 0)
				return new ApiResult<DtoHoldCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoHoldCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoHoldCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// No hold identifier is sent here. Any identifier the server creates comes back inside
			// DtoHoldCoins for use with CancelHold and CompleteHold.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (HoldCoins).");
			// Sent to rest/pos/holdCoins.
			return GetInnerProcessorHttpRequest<DtoHoldCoins>("rest/pos/holdCoins", parameters, null);
		}

		/// <summary>
		/// Отменить заморозку бонусов
		/// </summary>
		public ApiResult<DtoCancelHold> CancelHold(float amount, string holdId, string phone, string pin, string inn = null)
		{
			// holdId sits between amount and phone in both overloads of this method.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoCancelHold>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (CancelHold) without ApiKey.");
			return CancelHold(ApiKey, amount, holdId, phone, pin, inn);
		}

		/// <summary>
		/// Отменить заморозку бонусов
		/// </summary>
		public ApiResult<DtoCancelHold> CancelHold(string apiKey, float amount, string holdId, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoCancelHold>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// Checks run key, amount, holdId, phone, then the pin-or-inn rule.
			if (amount <= 0)
				return new ApiResult<DtoCancelHold>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			// An empty holdId is rejected locally. Its content is otherwise passed through
			// unchanged.
			if (string.IsNullOrEmpty(holdId))
				return new ApiResult<DtoCancelHold>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"holdId\" can't be null or empty.", ErrorMessage = "Argument \"holdId\" can't be null or empty." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoCancelHold>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoCancelHold>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// amount, holdId and phone are always sent, and pin and inn are appended below when
			// present.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"holdId", holdId},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (CancelHold).");
			// Sent to rest/pos/cancelHold.
			return GetInnerProcessorHttpRequest<DtoCancelHold>("rest/pos/cancelHold", parameters, null);
		}

		/// <summary>
		/// Завершить заморозку бонусов
		/// </summary>
		public ApiResult<DtoCompleteHold> CompleteHold(float amount, string holdId, string phone, string pin, string inn = null)
		{
			// Same signature shape as CancelHold, including the holdId position.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoCompleteHold>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (CompleteHold) without ApiKey.");
			return CompleteHold(ApiKey, amount, holdId, phone, pin, inn);
		}

		/// <summary>
		/// Завершить заморозку бонусов
		/// </summary>
		public ApiResult<DtoCompleteHold> CompleteHold(string apiKey, float amount, string holdId, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoCompleteHold>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// The same checks in the same order as CancelHold, so both methods reject the same
			// inputs.
			if (amount <= 0)
				return new ApiResult<DtoCompleteHold>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			if (string.IsNullOrEmpty(holdId))
				return new ApiResult<DtoCompleteHold>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"holdId\" can't be null or empty.", ErrorMessage = "Argument \"holdId\" can't be null or empty." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoCompleteHold>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoCompleteHold>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The parameter set matches CancelHold exactly; only the endpoint and response type
			// differ.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)},
				{"holdId", holdId},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (CompleteHold).");
			// Sent to rest/pos/completeHold.
			return GetInnerProcessorHttpRequest<DtoCompleteHold>("rest/pos/completeHold", parameters, null);
		}

		/// <summary>
		/// Поиск транзакции
		/// </summary>
		/// <param name="idTransaction">Идентификатор транзакции.</param>
		/// <param name="pin">ПИН код клиента.</param>
		/// <param name="inn">ИНН клиента.</param>
		public ApiResult<DtoFindTransaction> FindTransaction(string idTransaction, string pin, string inn = null)
		{
			// The keyless overload takes only the transaction id and identifiers; no phone is
			// involved.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoFindTransaction>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (FindTransaction) without ApiKey.");
			return FindTransaction(ApiKey, idTransaction, pin, inn);
		}

		/// <summary>
		/// Поиск транзакции
		/// </summary>
		/// <param name="apiKey">Ключ доступа.</param>
		/// <param name="idTransaction">Идентификатор транзакции.</param>
		/// <param name="pin">ПИН код клиента.</param>
		/// <param name="inn">ИНН клиента.</param>
		public ApiResult<DtoFindTransaction> FindTransaction(string apiKey, string idTransaction, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoFindTransaction>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// Checks run key, idTransaction, then the pin-or-inn rule. phone is not required for
			// this lookup.
			if (string.IsNullOrEmpty(idTransaction))
				return new ApiResult<DtoFindTransaction>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"idTransaction\" can't be null or empty.", ErrorMessage = "Argument \"idTransaction\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoFindTransaction>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// idTransaction is sent under the parameter name "id", not under its argument name.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"id", idTransaction},
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (FindTransaction).");
			// Sent to rest/pos/findTransaction and deserialized as DtoFindTransaction.
			return GetInnerProcessorHttpRequest<DtoFindTransaction>("rest/pos/findTransaction", parameters, null);
		}

		/// <summary>
		/// Добавить бонусы
		/// </summary>
		public ApiResult<DtoAddCoins> AddCoins(string phone, float amount, string pin, string inn = null)
		{
			// The keyless overload takes phone before amount, like PayWithCoins.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoAddCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (AddCoins) without ApiKey.");
			return AddCoins(ApiKey, phone, amount, pin, inn);
		}

		/// <summary>
		/// Добавить бонусы
		/// </summary>
		public ApiResult<DtoAddCoins> AddCoins(string apiKey, string phone, float amount, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoAddCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// phone is checked before amount here, so an empty phone with amount 0 reports the
			// phone error.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoAddCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (amount <= 0)
				return new ApiResult<DtoAddCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"amount\" can't be equal be zero and can't be less than zero.", ErrorMessage = "Argument \"amount\" can't be equal be zero and can't be less than zero." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoAddCoins>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The same three fixed parameters as Charge, with the amount formatted invariantly.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone},
				{"amount", amount.ToString(CultureInfo.InvariantCulture)}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}

			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}

			PluginContext.Log.Info("Web request. Method (AddCoins).");
			// Sent to rest/pos/addCoins, a different endpoint from setCoins even though both are
			// documented as adding bonuses.
			return GetInnerProcessorHttpRequest<DtoAddCoins>("rest/pos/addCoins", parameters, null);
		}	

		/// <summary>
		/// Список активных конкурсов клиента
		/// </summary>
		public ApiResult<DtoGetClientContests> GetClientContests(string phone, string pin, string inn = null)
		{
			// Same keyless pattern as FindClient. No amount or extra identifier is needed.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGetClientContests>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GetClientContests) without ApiKey.");
			return GetClientContests(ApiKey, phone, pin, inn);
		}

		/// <summary>
		/// Список активных конкурсов клиента
		/// </summary>
		public ApiResult<DtoGetClientContests> GetClientContests(string apiKey, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGetClientContests>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// phone plus pin or inn is the whole requirement for this list call.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoGetClientContests>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGetClientContests>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The fixed part is just the key and phone.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}

			PluginContext.Log.Info("Web request. Method (GetClientContests).");
			// Sent to rest/pos/getClientContests.
			return GetInnerProcessorHttpRequest<DtoGetClientContests>("rest/pos/getClientContests", parameters, null);
		}

		/// <summary>
		/// Список действующих акций клиента
		/// </summary>
		public ApiResult<DtoGetClientActions> GetClientActions(string phone, string pin, string inn = null)
		{
			// Same keyless pattern as GetClientContests.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGetClientActions>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GetClientActions) without ApiKey.");
			return GetClientActions(ApiKey, phone, pin, inn);
		}

		/// <summary>
		/// Список действующих акций клиента
		/// </summary>
		public ApiResult<DtoGetClientActions> GetClientActions(string apiKey, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGetClientActions>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// The same checks as GetClientContests, in the same order.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoGetClientActions>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGetClientActions>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The fixed part is just the key and phone, with the identifiers appended below.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}

			PluginContext.Log.Info("Web request. Method (GetClientActions).");
			// Sent to rest/pos/getClientActions.
			return GetInnerProcessorHttpRequest<DtoGetClientActions>("rest/pos/getClientActions", parameters, null);
		}

		/// <summary>
		/// Список регулярных бонусных программ клиента
		/// </summary>
		public ApiResult<DtoGetClientRecurrents> GetClientRecurrents(string phone, string pin, string inn = null)
		{
			// Same keyless pattern as GetClientContests.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGetClientRecurrents>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GetClientRecurrents) without ApiKey.");
			return GetClientRecurrents(ApiKey, phone, pin, inn);
		}

		/// <summary>
		/// Список регулярных бонусных программ клиента
		/// </summary>
		public ApiResult<DtoGetClientRecurrents> GetClientRecurrents(string apiKey, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGetClientRecurrents>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// The same checks as the other client list calls.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoGetClientRecurrents>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGetClientRecurrents>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone}
			};
			// pin is added first, then inn below when it is present.
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}

			PluginContext.Log.Info("Web request. Method (GetClientRecurrents).");
			// Sent to rest/pos/getClientRecurrents.
			return GetInnerProcessorHttpRequest<DtoGetClientRecurrents>("rest/pos/getClientRecurrents", parameters, null);
		}

		/// <summary>
		/// Применить выбранную акцию
		/// </summary>
		public ApiResult<DtoGiveAction> GiveAction(string phone, string actionId, string pin, string inn = null)
		{
			// actionId sits between phone and pin in both overloads.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGiveAction>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GiveAction) without ApiKey.");
			return GiveAction(ApiKey, phone, actionId, pin, inn);
		}

		/// <summary>
		/// Применить выбранную акцию
		/// </summary>
		public ApiResult<DtoGiveAction> GiveAction(string apiKey, string phone, string actionId, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGiveAction>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoGiveAction>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			// actionId is checked after phone and before the pin-or-inn rule. An empty id is
			// rejected locally.
			if (string.IsNullOrEmpty(actionId))
				return new ApiResult<DtoGiveAction>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"actionId\" can't be null or empty.", ErrorMessage = "Argument \"actionId\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGiveAction>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// actionId is sent under its own name next to phone.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone},
				{"actionId", actionId}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (GiveAction).");
			// Sent to rest/pos/giveAction.
			return GetInnerProcessorHttpRequest<DtoGiveAction>("rest/pos/giveAction", parameters, null);
		}

		/// <summary>
		/// Участвовать в регулярном бонусе
		/// </summary>
		public ApiResult<DtoGiveRecurrent> GiveRecurrent(string phone, string recurrentId, string pin, string inn = null)
		{
			// recurrentId sits between phone and pin in both overloads.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGiveRecurrent>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GiveRecurrent) without ApiKey.");
			return GiveRecurrent(ApiKey, phone, recurrentId, pin, inn);
		}

		/// <summary>
		/// Участвовать в регулярном бонусе
		/// </summary>
		public ApiResult<DtoGiveRecurrent> GiveRecurrent(string apiKey, string phone, string recurrentId, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGiveRecurrent>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoGiveRecurrent>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			// An empty recurrentId is rejected before the pin-or-inn rule is tested.
			if (string.IsNullOrEmpty(recurrentId))
				return new ApiResult<DtoGiveRecurrent>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"recurrentId\" can't be null or empty.", ErrorMessage = "Argument \"recurrentId\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGiveRecurrent>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// recurrentId is always sent, next to the key and phone.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone},
				{"recurrentId", recurrentId}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (GiveRecurrent).");
			// Sent to rest/pos/giveRecurrent.
			return GetInnerProcessorHttpRequest<DtoGiveRecurrent>("rest/pos/giveRecurrent", parameters, null);
		}

		/// <summary>
		/// Участвовать в конкурсе
		/// </summary>
		public ApiResult<DtoGiveContest> GiveContest(string phone, string contestId, string pin, string inn = null)
		{
			// contestId sits between phone and pin in both overloads.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGiveContest>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GiveContest) without ApiKey.");
			return GiveContest(ApiKey, phone, contestId, pin, inn);
		}

		/// <summary>
		/// Участвовать в конкурсе
		/// </summary>
		public ApiResult<DtoGiveContest> GiveContest(string apiKey, string phone, string contestId, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGiveContest>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoGiveContest>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			// An empty contestId is rejected before the pin-or-inn rule is tested.
			if (string.IsNullOrEmpty(contestId))
				return new ApiResult<DtoGiveContest>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"contestId\" can't be null or empty.", ErrorMessage = "Argument \"contestId\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGiveContest>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// contestId is always sent, next to the key and phone.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone},
				{"contestId", contestId}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}
			PluginContext.Log.Info("Web request. Method (GiveContest).");
			// Sent to rest/pos/giveContest.
			return GetInnerProcessorHttpRequest<DtoGiveContest>("rest/pos/giveContest", parameters, null);
		}

		/// <summary>
		/// Получение маркетинговых предложений
		/// </summary>
		public ApiResult<DtoGetClientMarketing> GetClientMarketing(string phone, string pin, string inn = null)
		{
			// Same keyless pattern as the other client list calls.
			if (string.IsNullOrEmpty(ApiKey))
				return new ApiResult<DtoGetClientMarketing>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"ApiKey\" can't be null or empty.", ErrorMessage = "Field \"ApiKey\" can't be null or empty." };
			PluginContext.Log.Info("Web request. Method (GetClientMarketing) without ApiKey.");
			return GetClientMarketing(ApiKey, phone, pin, inn);
		}

		/// <summary>
		/// Получение маркетинговых предложений
		/// </summary>
		public ApiResult<DtoGetClientMarketing> GetClientMarketing(string apiKey, string phone, string pin, string inn = null)
		{
			if (string.IsNullOrEmpty(apiKey))
				return new ApiResult<DtoGetClientMarketing>(false, HttpStatusCode.BadRequest, null) { Error = "Field \"apiKey\" can't be null or empty.", ErrorMessage = "Field \"apiKey\" can't be null or empty." };
			// phone plus pin or inn is required, as in GetClientContests.
			if (string.IsNullOrEmpty(phone))
				return new ApiResult<DtoGetClientMarketing>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"phone\" can't be null or empty.", ErrorMessage = "Argument \"phone\" can't be null or empty." };
			if (string.IsNullOrEmpty(pin) & string.IsNullOrEmpty(inn))
				return new ApiResult<DtoGetClientMarketing>(false, HttpStatusCode.BadRequest, null) { Error = "Argument \"pin\" or \"inn\" must be set.", ErrorMessage = "Argument \"pin\" or \"inn\" must be set." };

			// The fixed part is just the key and phone.
			var parameters = new Dictionary<string, string>
			{
				{"_apikey", apiKey},
				{"phone", phone}
			};
			if (!string.IsNullOrEmpty(pin))
			{
				parameters.Add("pin", pin);
			}
			if (!string.IsNullOrEmpty(inn))
			{
				parameters.Add("inn", inn);
			}

			PluginContext.Log.Info("Web request. Method (GetClientMarketing).");
			// Sent to rest/pos/getClientMarketing.
			return GetInnerProcessorHttpRequest<DtoGetClientMarketing>("rest/pos/getClientMarketing", parameters, null);
		}	
		#endregion

		#region General Helpers

		/// <summary>
		/// Every GET in this class comes through here. It pins TBody to object and passes a null
		/// body, so a GET never carries one.
		/// </summary>
		private ApiResult<T> GetInnerProcessorHttpRequest<T>(string apiName, Dictionary<string, string> parameters, Dictionary<string, string> headers) where T : class
		{
			return InnerProcessorHttpRequest<T, object>("GET", apiName, parameters, headers, null);
		}

		/// <summary>
		/// Used only by the two save methods. The body object is handed to WebQuery unchanged, and
		/// this class does not serialize it itself.
		/// </summary>
		private ApiResult<T> PostInnerProcessorHttpRequest<T, TBody>(string apiName, Dictionary<string, string> parameters, Dictionary<string, string> headers, TBody body) where T : class
		{
			return InnerProcessorHttpRequest<T, TBody>("POST", apiName, parameters, headers, body);
		}

		/// <summary>
		/// The single request pipeline. It sends the request, logs it, treats any status other than
		/// 200 as a failure, then parses the body twice: first as an error envelope, then as T.
		/// Every exception is caught and turned into an ApiResult, so callers get a result object
		/// instead of an exception for transport, parse and logging failures.
		/// </summary>
		private ApiResult<T> InnerProcessorHttpRequest<T, TBody>(string method, string apiName, Dictionary<string, string> parameters, Dictionary<string, string> headers, TBody body) where T : class
		{
			try
			{
				// The using declaration disposes the response whichever way the try block is left,
				// including the early returns below. An exception from SendRequest goes straight
				// to one of the catch blocks.
				using var response = _webQuery.SendRequest(method, apiName, parameters, headers, body);

				PluginContext.Log.Info("-------RESPONSE-------");
				PluginContext.Log.Info("ApiName: " + apiName);
				PluginContext.Log.Info("Method: " + method);

				// Anything other than exactly 200 fails, including other 2xx codes such as 201 or
				// 204. The body is not read, so the result carries only the status code and no
				// Error text.
				if (response.StatusCode != HttpStatusCode.OK)
				{
					PluginContext.Log.Info($"Status: {response.StatusCode}");
					PluginContext.Log.Info("-----END RESPONSE-----");

					// default(T) is null here because T is constrained to reference types.
					return new ApiResult<T>(false, response.StatusCode, default(T));
				}

				var receiveStream = response.GetResponseStream();
				// When this branch is taken, the result is unsuccessful while its status code is
				// still OK, and no END RESPONSE marker is logged.
				if (receiveStream == null)
				{
					return new ApiResult<T>(false, response.StatusCode, default(T)) { Error = "Incoming response stream is empty.", ErrorMessage = "Incoming response stream is empty." };
				}
				// Disposing the reader also closes receiveStream. StreamReader defaults to UTF-8
				// and honours a byte order mark if one is present.
				using (var reader = new StreamReader(receiveStream))
				{
					// The whole body is held as one string, so it can be both logged and parsed
					// twice without reading the stream again.
					var data = reader.ReadToEnd();

					// The full response body is written to the plugin log on every successful
					// read, whatever it contains.
					PluginContext.Log.Info("Response: " + data);

					// First pass: read the body as an error envelope. Json.NET ignores members
					// that DtoError does not declare, so an ordinary success object usually still
					// yields a DtoError with empty error fields. A body Json.NET cannot map onto
					// DtoError, such as a top-level array, makes GetError return null instead.
					var error = GetError(data);
					if (error != null)
					{
						// Only a non-empty Error or ErrorMessage marks the body as an error reply.
						// If both are null or empty, the body falls through to the normal payload
						// parse below.
						if (!string.IsNullOrEmpty(error.Error) || !string.IsNullOrEmpty(error.ErrorMessage))
						{
							PluginContext.Log.Info("Error: " + error.Error);
							PluginContext.Log.Info("Error message: " + error.ErrorMessage);
							PluginContext.Log.Info("-----END RESPONSE-----");

							// The success flag comes from the server's own Response field and is
							// not forced to false. The status code is the HTTP one, which is 200
							// on this path. The payload is null, and both error texts are copied
							// across.
							return new ApiResult<T>(error.Response, response.StatusCode, default(T)) { Error = error.Error, ErrorMessage = error.ErrorMessage };
						}
					}

					// Second pass: a body that cannot be turned into T throws, and the general
					// catch below converts that into BadRequest "Unknown error.". A literal JSON
					// null gives a null payload that is still reported as a success.
					var payload = JsonConvert.DeserializeObject<T>(data);

					PluginContext.Log.Info("-----END RESPONSE-----");
					// Reached only for a 200 reply whose body carries no error text.
					return new ApiResult<T>(true, response.StatusCode, payload);
				}
			}
			//Здесь обработка только для таймаут-эксепшона
			catch (WebException ex)
			{
				// Every WebException starts from this result, with status RequestTimeout and
				// "Unknown error.". Only the text changes below.
				var result = new ApiResult<T>(false, HttpStatusCode.RequestTimeout, default(T)) { Error = "Unknown error.", ErrorMessage = "Unknown error." };
				// ex.Status separates a timeout from other transport failures such as connection
				// or name resolution errors. Those keep "Unknown error." while the status code
				// stays RequestTimeout.
				if (ex.Status == WebExceptionStatus.Timeout)
				{
					result.Error = "Request timeout.";
					result.ErrorMessage = "Request timeout.";
				}
				return result;
			}
			catch (Exception)
			{
				// Every other exception, including a failed parse into T or a failure inside
				// logging, becomes BadRequest "Unknown error.". The exception is neither logged
				// nor rethrown, so its details are lost here.
				return new ApiResult<T>(false, HttpStatusCode.BadRequest, default(T)) { Error = "Unknown error.", ErrorMessage = "Unknown error." };
			}
		}

		/// <summary>
		/// Returns the parsed error envelope, or null when the text cannot be deserialized as
		/// DtoError. The caller treats null the same as an envelope with no error text.
		/// </summary>
		private DtoError GetError(string data)
		{
			try
			{
				// Any JSON shape that Json.NET can map onto DtoError returns an object, even when
				// none of its fields are filled.
				return JsonConvert.DeserializeObject<DtoError>(data);
			}
			//Здесь обработка только для ошибок десереализации json-строки
			catch (Exception)
			{
				// Swallowing the exception makes a non-error body, such as a JSON array or
				// non-JSON text, fall through to the payload parse instead of failing here.
				return null;
			}
		}

		#endregion
	}
}
