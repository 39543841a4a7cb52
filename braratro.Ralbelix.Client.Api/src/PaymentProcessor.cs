/*
 * Runs a loyalty-points payment type for the host's order payments. CollectData identifies the
 * client, either from a scanned QR code holding JSON or from a typed phone or number, asks how
 * many points to redeem and stores a ModelRalbelixOrders entry under the order id. OnPaymentAdded
 * reads that entry and caps redemption at the order sum. It previews the accrual, places a hold on
 * the redeemed points, offers marketing actions and sets the payment item sum to the points
 * redeemed. Pay completes the hold, accrues points for the order sum and writes rollback data,
 * which ReturnPayment uses to reverse both steps. When the web API can't be reached and the
 * cashier goes on, the client's phone and order sum are kept in _cacheRalbelixAddCoinsOffline, and
 * the order is marked through CustomData so that OnPaymentAdded and Pay skip the web calls.
 */
using BeOpen.Devices.KeyboardListener;
using braratro.Ralbelix.Client.Api.Cache;
using braratro.Ralbelix.Client.Api.Cache.Models;
using braratro.Ralbelix.Client.Api.Enums;
using braratro.Ralbelix.Client.Api.Extension;
using braratro.Ralbelix.Client.Api.Helpers;
using braratro.Ralbelix.Client.Api.Models;
using braratro.Ralbelix.Client.Api.Properties;
using braratro.Ralbelix.Client.Api.WebApiClient;
using braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace braratro.Ralbelix.Client.Api
{
	/// <summary>
	/// The host calls this processor through MarshalByRefObject. Its state across the payment steps
	/// of one order lives in the three caches, each keyed by order id.
	/// </summary>
	[UsedImplicitly]
	public class PaymentProcessor : MarshalByRefObject, IPaymentProcessor, IDisposable
	{
		/// <summary>
		/// Built once from the ApiKey setting. Every call also passes Settings.Default.Pin, read at
		/// call time.
		/// </summary>
		private readonly RalbelixPosWebApi _ralbelixPosWebApi;
		/// <summary>
		/// Client, balance and redemption choice per order. CollectData writes it, OnPaymentAdded
		/// completes it, and Pay removes it. A handler that finds the service unavailable deletes
		/// it.
		/// </summary>
		private readonly SerializableCache<ModelRalbelixOrders> _cacheRalbelixOrders;
		/// <summary>
		/// Phone and sum for orders whose points were not accrued online: offline orders, saving
		/// mode and failed accruals.
		/// </summary>
		private readonly SerializableCache<ModelRalbelixAddCoins> _cacheRalbelixAddCoinsOffline;
		/// <summary>
		/// The one marketing action chosen for each order. A later choice replaces it, and a
		/// rejected discount removes it.
		/// </summary>
		private readonly SerializableCache<ModelRalbelixActions> _cacheRalbelixActions;
		private readonly KeyboardListener _keyboardListener;
		/// <summary>
		/// Written by QrCodeHandler before _qrReceived is set, and read by CollectData only after
		/// its wait succeeds.
		/// </summary>
		private string _qrCode;
		private readonly AutoResetEvent _qrReceived;

		[NotNull]
		public string PaymentSystemKey => "ralbelix";

		[NotNull]
		public string PaymentSystemName => "Ralbelix API";

		/// <summary>
		/// Any exception in setup is logged and not rethrown, so construction always completes.
		/// Fields assigned after the failing step stay null.
		/// </summary>
		public PaymentProcessor(
			[NotNull] SerializableCache<ModelRalbelixOrders> cacheRalbelixOrders,
			[NotNull] SerializableCache<ModelRalbelixAddCoins> cacheRalbelixAddCoinsOffline,
			[NotNull] SerializableCache<ModelRalbelixActions> cacheRalbelixActions)
		{
			try
			{
				PluginContext.Log.Info("Payment Ralbelix was init");
				_cacheRalbelixOrders = cacheRalbelixOrders;
				_cacheRalbelixAddCoinsOffline = cacheRalbelixAddCoinsOffline;
				_cacheRalbelixActions = cacheRalbelixActions;
				_ralbelixPosWebApi = new RalbelixPosWebApi(Settings.Default.ApiKey);
				_keyboardListener = new KeyboardListener();
				_qrReceived = new AutoResetEvent(false);
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"{ex}");
			}
		}

		/// <summary>
		/// Fills the order's cache entry before the payment item is added. If FindClientHandler
		/// returns null (service unreachable and the cashier went on), no entry is written. Instead
		/// the context gets a CustomData, whose IsOfflineMode flag OnPaymentAdded and Pay test.
		/// </summary>
		public void CollectData(
			Guid orderId,
			Guid paymentTypeId,
			IUser cashier,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context)
		{
			try
			{
				PluginContext.Log.InfoFormat("(Ralbelix) Collect data for order ({0})", orderId);
				var phoneNumber = string.Empty;

				// Index 0 means QR scan and index 1 means manual entry. Any other result aborts
				// with a failure.
				var resultChoose = viewManager.ShowChooserPopup(
					"Выберите способ ввода",
					new[]
					{
						"Qr код",
						"Ввод в ручную"
					});

				if (resultChoose == 0)
				{
					// Clear the listener and any signal left by a scan that came after an earlier
					// wait ended, before subscribing, so neither is taken as the QR text.
					_keyboardListener.Clear();
					_qrReceived.Reset();
					// Subscribed only for the wait, so keyboard text outside CollectData never
					// reaches _qrCode.
					_keyboardListener.NewText += QrCodeHandler;

					// Wait at most 10 seconds for one scanned line. The AutoResetEvent resets
					// itself once a wait succeeds.
					if (!_qrReceived.WaitOne(10000))
					{
						// On timeout the handler is removed and any late value is cleared, so a
						// scan after the failure does not linger as the next order's QR text.
						_qrCode = null;
						_keyboardListener.NewText -= QrCodeHandler;

						PluginContext.Log.Warn("Пользователь не просканировал штрих-код. Операция отменена.");
						throw new PaymentActionFailedException("Штрих-код не просканирован.");
					}
					// Removed after success as well, so a second scan can't overwrite _qrCode
					// while it is being parsed.
					_keyboardListener.NewText -= QrCodeHandler;

					try
					{
						// The QR text must be JSON with a Phone value. Text that isn't valid JSON
						// throws here. Both that and an empty Phone end in the catch below, which
						// logs them and raises the same failure message.
						var data = JsonConvert.DeserializeObject<ModelQr>(_qrCode);
						if (data == null || string.IsNullOrEmpty(data.Phone))
						{
							PluginContext.Log.Error($"Empty QR code for order ({orderId})");
							throw new PaymentActionFailedException("Не удалось прочитать QR код. Возможно не верный QR код.");
						}
						phoneNumber = data.Phone;
					}
					catch (Exception ex)
					{
						PluginContext.Log.Error($"Error parse QR code for order ({orderId})", ex);
						throw new PaymentActionFailedException("Не удалось прочитать QR код. Возможно не верный QR код.");
					}
				}
				else if (resultChoose == 1)
				{
					// The numeric tab lets the cashier type a client number instead of a phone. It
					// is turned into a string and used in the phone's place from here on.
					var extendedInputDialogSettings = new ExtendedInputDialogSettings
					{
						EnablePhone = true,
						EnableNumericString = true,
						TabTitlePhone = "Введите телефонный номер клиента системы Ralbelix",
						TabTitleNumericString = "Введите данные клиента системы Ralbelix"
					};
					// A null result means the dialog was cancelled. The resulting
					// PaymentActionCancelledException passes through the catch below unchanged.
					var resultInput = viewManager.ShowExtendedInputDialog("Ralbelix. Система лояльности клиента.", "Выберете способ ввода данных", extendedInputDialogSettings)
					                  ?? throw new PaymentActionCancelledException();

					// A result of any other type leaves phoneNumber empty, which fails at the
					// check below.
					if (resultInput is PhoneInputDialogResult phoneInputDialogResult)
					{
						phoneNumber = phoneInputDialogResult.PhoneNumber;
					}
					else if (resultInput is NumberInputDialogResult numberInputDialogResult)
					{
						phoneNumber = numberInputDialogResult.Number.ToString();
					}

					if (string.IsNullOrEmpty(phoneNumber))
					{
						throw new PaymentActionFailedException("Не введены данные.");
					}
				}
				else
				{
					PluginContext.Log.Warn("Пользователь не выбрал способ ввода. Операция отменена.");
					throw new PaymentActionFailedException("Операция прервана пользователем.");
				}

				// Throws when the client isn't registered or the cashier stops. Returns null only
				// for the offline path.
				var findClientResult = FindClientHandler(phoneNumber, orderId, viewManager);
				if (findClientResult != null)
				{
					var withdrawCoins = 0f;
					var isSavingCoins = false;

					// Caps the points redeemable on this order, derived from the order's ResultSum
					// and the LimitBonusPay setting.
					var percentLimitPayment = (float) PluginContext.Operations.GetOrderById(orderId).ResultSum.GetPercent(Settings.Default.LimitBonusPay);

					// Redemption is offered only when the balance holds at least one whole point.
					// Otherwise the client only saves.
					if (findClientResult.Result.Response.Coins >= 1f)
					{
						var useCoins = viewManager.ShowYesNoPopup(
							"Информация о клиенте",
							$"Ф.И.О.: {findClientResult.Result.Response.Name}\n" +
							$"Уровень ранга: {findClientResult.Result.Response.Level}\n" +
							$"Кол-во баллов: {findClientResult.Result.Response.Coins}" +
							$"\n\nИспользовать баллы?");

						if (useCoins)
						{
							var repeatRequestCountCoins = true;
							// The smaller of the cap and the balance: cap 150 with balance 80
							// gives 80, and cap 50 with balance 80 gives 50.
							var maxWithdrawCoins = percentLimitPayment > findClientResult.Result.Response.Coins
								? findClientResult.Result.Response.Coins
								: percentLimitPayment;

							do
							{
								// A null result from the sum dialog is a failure, not a cancel.
								var resultInput = viewManager.ShowInputDialog(
									$"Введите кол-во списываемых баллов. Доступно для списания: {maxWithdrawCoins}",
									InputDialogTypes.Sum) ?? throw new PaymentActionFailedException("Не введено кол-во списываемых баллов.");

								var coins = string.Empty;
								if (resultInput is NumberInputDialogResult numberInputDialogResult)
								{
									coins = numberInputDialogResult.Number.ToString();
								}

								if (string.IsNullOrEmpty(coins))
								{
									throw new PaymentActionFailedException("Не введено кол-во списываемых баллов.");
								}

								// With a maximum of 80, entering 100 shows the popup. Yes loops to
								// ask again, while No ends in saving mode with nothing redeemed.
								// Entering 50 sets withdrawCoins to 50.
								if (float.Parse(coins) > maxWithdrawCoins)
								{
									var enterAgain = viewManager.ShowYesNoPopup(
										"Ошибка",
										$"Недостаточно баллов\n" +
										$"{maxWithdrawCoins} - максимальное количество баллов для оплаты этого заказа.\n\n" +
										"Ввести сумму заново?");

									if (!enterAgain)
									{
										withdrawCoins = 0f;
										isSavingCoins = true;
										repeatRequestCountCoins = false;
									}
								}
								else
								{
									withdrawCoins = float.Parse(coins);
									repeatRequestCountCoins = false;
								}
							} while (repeatRequestCountCoins);
						}
						else
						{
							withdrawCoins = 0f;
							isSavingCoins = true;
						}
					}
					else
					{
						isSavingCoins = true;
						viewManager.ShowOkPopup(
							"Информация о клиенте",
							$"Ф.И.О.: {findClientResult.Result.Response.Name}\n" +
							$"Уровень ранга: {findClientResult.Result.Response.Level}\n" +
							$"Кол-во баллов: {findClientResult.Result.Response.Coins}");
					}

					// OnPaymentAdded later sets Sum and IdHold on this entry.
					var modelRalbelixOrders = new ModelRalbelixOrders(
						string.Empty,
						findClientResult.Result.Response.Name,
						findClientResult.Result.Response.Telephone,
						findClientResult.Result.Response.Coins,
						withdrawCoins,
						isSavingCoins,
						decimal.Zero);
					// AddOrUpdate replaces any earlier entry, so running CollectData again for the
					// same order discards the previous choice.
					_cacheRalbelixOrders.AddOrUpdate(orderId, modelRalbelixOrders);
				}
				else
				{
					context.SetCustomData(new CustomData(true));
				}
			}
			catch (PaymentActionFailedException ex)
			{
				// Only PaymentActionFailedException, rethrown with its message, and the cashier's
				// cancel reach the host. Every other exception is logged and swallowed, so payment
				// goes on.
				throw new PaymentActionFailedException(ex.Message);
			}
			catch (PaymentActionCancelledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"{ex}");
			}
		}

		/// <summary>
		/// Stores the text before Set, so the waiting CollectData reads the value from this scan.
		/// </summary>
		private void QrCodeHandler(object sender, NewStringEventArgs e)
		{
			_qrCode = e.Text;
			PluginContext.Log.Info($"Scanned Qr code: {_qrCode}");
			_qrReceived.Set();
		}

		/// <summary>
		/// Runs once the payment item exists. The offline path only records the accrual and leaves
		/// the item sum untouched. The online path holds the points, offers actions and sets the
		/// item sum to the points redeemed.
		/// </summary>
		public void OnPaymentAdded(
			IOrder order,
			IPaymentItem paymentItem,
			IUser cashier,
			IOperationService operationService,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context)
		{
			try
			{
				PluginContext.Log.Info($"(Ralbelix) Prepare to pay to OrderId: {order.Id}");

				var customData = context.GetCustomData<CustomData>();

				if (customData != null && customData.IsOfflineMode)
				{
					// An entry already written by FindClientHandler (with sum zero) gets the
					// order's current ResultSum. Otherwise one is built from the phone in the
					// order cache.
					if (_cacheRalbelixAddCoinsOffline.TryGetById(order.Id, out var modelRalbelixAddCoins))
					{
						modelRalbelixAddCoins.Sum = order.ResultSum;
						_cacheRalbelixAddCoinsOffline.AddOrUpdate(order.Id, modelRalbelixAddCoins);
					}
					else
					{
						if (!_cacheRalbelixOrders.TryGetById(order.Id, out var modelRalbelixOrders))
						{
							PluginContext.Log.Info($"Order not found ({order.Id})");
							throw new PaymentActionFailedException("Гость Ralbelix не найден в заказе.");
						}

						var modelRalbelixAdd = new ModelRalbelixAddCoins(modelRalbelixOrders.PhoneNumber, order.ResultSum);
						_cacheRalbelixAddCoinsOffline.AddOrUpdate(order.Id, modelRalbelixAdd);
					}

					return;
				}

				if (!_cacheRalbelixOrders.TryGetById(order.Id, out var modelRalbelixOrder))
				{
					PluginContext.Log.Info($"Order not found ({order.Id})");
					throw new PaymentActionFailedException("Гость Ralbelix не найден в заказе.");
				}

				// Redemption can't exceed the order: 500 points on an order with ResultSum 300
				// becomes 300, and the cashier is told.
				if (modelRalbelixOrder.WithdrawCoins > (double) order.ResultSum)
				{
					modelRalbelixOrder.WithdrawCoins = (float) order.ResultSum;
					viewManager.ShowOkPopup(
						"Информация",
						$"Будет списано {modelRalbelixOrder.WithdrawCoins} баллов");
				}

				modelRalbelixOrder.Sum = order.ResultSum;

				// Saved before the web calls. A handler that finds the service unavailable deletes
				// it again, so Pay then finds no entry.
				_cacheRalbelixOrders.AddOrUpdate(order.Id, modelRalbelixOrder);

				// A null result means the cashier went on offline. The handler already queued the
				// accrual, and the item sum is left unchanged.
				var calculateChargeResult = CalculateChargeHandler(modelRalbelixOrder.PhoneNumber, order, viewManager);
				if (calculateChargeResult == null)
				{
					return;
				}

				// Pay makes no web call in saving mode or when under one point is redeemed, so the
				// accrual is queued here in the same cache that the offline path uses.
				if (!modelRalbelixOrder.IsSavingUpCoins && modelRalbelixOrder.WithdrawCoins >= 1f)
				{
					var holdCoinsResult = HoldCoinsHandler(modelRalbelixOrder.WithdrawCoins, modelRalbelixOrder.PhoneNumber, order, viewManager);
					if (holdCoinsResult != null)
					{
						// The hold id is what Pay passes to CompleteHold.
						modelRalbelixOrder.IdHold = holdCoinsResult.Result.Response;
						_cacheRalbelixOrders.AddOrUpdate(order.Id, modelRalbelixOrder);
					}
					else
					{
						// The cashier went on without the service: nothing is held, so the
						// payment item below redeems nothing.
						modelRalbelixOrder.WithdrawCoins = 0f;
					}
				}
				else
				{
					var modelRalbelixAdd = new ModelRalbelixAddCoins(modelRalbelixOrder.PhoneNumber, order.ResultSum);
					_cacheRalbelixAddCoinsOffline.AddOrUpdate(order.Id, modelRalbelixAdd);
				}

				// The accrual preview is shown only when the service reports Result as true.
				if (calculateChargeResult.Result.Response.Result)
				{
					viewManager.ShowOkPopup(
						"Информация",
						$"Будет начислено:\n\n" +
						$"Баллов: {calculateChargeResult.Result.Response.Coins}\n" +
						$"Баллов по реферальной программе: {calculateChargeResult.Result.Response.ReferralCoins}");
				}

				// Called directly, with no fallback prompt. A failed status just skips the offer
				// of actions.
				var clientMarketingResult = _ralbelixPosWebApi.GetClientMarketing(modelRalbelixOrder.PhoneNumber, Settings.Default.Pin);
				if (clientMarketingResult.Status)
				{
					var input = new List<Tuple<string, ModelRalbelixActions>>();
					// Presents are filtered against the balance left after redemption: 120 points
					// less 50 redeemed leaves 70, so a present costing 80 is not listed.
					var accountBalance = modelRalbelixOrder.Coins - modelRalbelixOrder.WithdrawCoins;

					AddInputs(input, clientMarketingResult, accountBalance, modelRalbelixOrder);

					var chosenAction = viewManager.ExShowChooserPopup("Акции и подарки", input);

					if (chosenAction != null)
					{
						// ApplyChosenAction may add a discount and reload the order. Using its
						// return value means ChangePaymentItemSum gets the current order.
						order = ApplyChosenAction(operationService, viewManager, order, chosenAction);
					}
				}

				// One point counts as one currency unit. With nothing redeemed, the item sum
				// becomes zero.
				operationService.ChangePaymentItemSum(
					(decimal) modelRalbelixOrder.WithdrawCoins,
					(decimal) modelRalbelixOrder.WithdrawCoins,
					(decimal) modelRalbelixOrder.WithdrawCoins,
					paymentItem,
					order,
					operationService.GetCredentials());
			}
			catch (PaymentActionFailedException ex)
			{
				// Failures reach the host with their message. Every other exception is only
				// logged, so adding the payment goes on.
				throw new PaymentActionFailedException(ex.Message);
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"{ex}");
			}
		}

		/// <summary>
		/// A discount reward must match an active host discount type by the GUID in ExternalId. If
		/// it doesn't, the cashier is told, the stored action is removed and the order is returned
		/// reloaded. Other reward types are stored without changing the order.
		/// </summary>
		private IOrder ApplyChosenAction(IOperationService operationService, IViewManager viewManager, IOrder order, ModelRalbelixActions chosenAction)
		{
			var successAction = true;
			var isDiscount = !string.IsNullOrEmpty(chosenAction.RewardType) && chosenAction.RewardType.Equals(ExActionType.GetString(EActionType.Discount));

			IDiscountType braratroDiscount = null;
			// An ExternalId that is not a GUID leaves braratroDiscount null and is handled as a
			// discount that was not found.
			if (isDiscount && Guid.TryParse(chosenAction.ExternalId, out var id))
			{
				braratroDiscount = operationService.TryGetDiscountTypeById(id);
			}

			if (isDiscount)
			{
				if (braratroDiscount == null)
				{
					PluginContext.Log.Info($"Акция {chosenAction.Name} не найдена в системе braratro.");
					viewManager.ShowOkPopup(
						"Ошибка",
						$"Акция {chosenAction.Name} не найдена в системе braratro. Вы должны завести акцию в систему braratro и привязать её в системе Ralbelix.");
					successAction = false;
				}
				else if (!braratroDiscount.IsActive)
				{
					PluginContext.Log.Info($"Акция {chosenAction.Name} не активирована в системе braratro.");
					viewManager.ShowOkPopup(
						"Ошибка",
						$"Акция {chosenAction.Name} не активирована в системе braratro. Что бы акция заработала нужно её активировать в системе braratro.");
					successAction = false;
				}
			}

			if (!successAction)
			{
				_cacheRalbelixActions.Delete(order.Id);
				return operationService.GetOrderById(order.Id);
			}

			if (!isDiscount)
			{
				_cacheRalbelixActions.AddOrUpdate(order.Id, chosenAction);

				return operationService.GetOrderById(order.Id);
			}

			// The discount is added only if the order doesn't already carry it, so running this
			// again doesn't stack it. On an order with no discounts, All is true.
			var isNewAction = order.Discounts.All(a => a.DiscountType.Id != braratroDiscount.Id);
			if (isNewAction)
			{
				var session = operationService.CreateEditSession();
				session.AddDiscount(braratroDiscount, order);
				operationService.SubmitChanges(operationService.GetCredentials(), session);
				order = operationService.GetOrderById(order.Id);
			}

			_cacheRalbelixActions.AddOrUpdate(order.Id, chosenAction);
			return order;
		}

		/// <summary>
		/// Fills the chooser from four lists, in order: presents, actions, recurrents, contests.
		/// Presents are kept only if affordable and carry no ExternalId or RewardType. Actions
		/// accept discount, present and coins rewards, recurrents accept those plus qr, and
		/// contests accept only discount and present.
		/// </summary>
		private void AddInputs(List<Tuple<string, ModelRalbelixActions>> input, ApiResult<DtoGetClientMarketing> clientMarketingResult, float accountBalance, ModelRalbelixOrders modelRalbelixOrders)
		{
			for (var i = 0; i < clientMarketingResult.Result.Response.Presents.Count; i++)
			{
				// A present costing exactly the balance is kept.
				if (clientMarketingResult.Result.Response.Presents[i].Cost > accountBalance)
				{
					continue;
				}

				input.Add(
					new Tuple<string, ModelRalbelixActions>(
						$"Подарок: {clientMarketingResult.Result.Response.Presents[i].Name} " +
						$"Цена: {clientMarketingResult.Result.Response.Presents[i].Cost} баллов.",
						new ModelRalbelixActions(
							EClientMarketingType.Presents,
							clientMarketingResult.Result.Response.Presents[i].Name,
							modelRalbelixOrders.PhoneNumber,
							clientMarketingResult.Result.Response.Presents[i].Id,
							string.Empty,
							string.Empty)
					));
			}

			for (var i = 0; i < clientMarketingResult.Result.Response.Actions.Count; i++)
			{
				if (
					!clientMarketingResult.Result.Response.Actions[i].RewardType.Equals(ExActionType.GetString(EActionType.Discount)) &&
					!clientMarketingResult.Result.Response.Actions[i].RewardType.Equals(ExActionType.GetString(EActionType.Present)) &&
					!clientMarketingResult.Result.Response.Actions[i].RewardType.Equals(ExActionType.GetString(EActionType.Coins)))
				{
					continue;
				}

				input.Add(
					new Tuple<string, ModelRalbelixActions>(
						$"Акция: {clientMarketingResult.Result.Response.Actions[i].Name}",
						new ModelRalbelixActions(
							EClientMarketingType.Actions,
							clientMarketingResult.Result.Response.Actions[i].Name,
							modelRalbelixOrders.PhoneNumber,
							clientMarketingResult.Result.Response.Actions[i].Id,
							clientMarketingResult.Result.Response.Actions[i].ExternalId,
							clientMarketingResult.Result.Response.Actions[i].RewardType)
					));
			}

			for (var i = 0; i < clientMarketingResult.Result.Response.Recurrents.Count; i++)
			{
				if (!clientMarketingResult.Result.Response.Recurrents[i].RewardType.Equals(ExActionType.GetString(EActionType.Discount)) &&
				    !clientMarketingResult.Result.Response.Recurrents[i].RewardType.Equals(ExActionType.GetString(EActionType.Present)) &&
				    !clientMarketingResult.Result.Response.Recurrents[i].RewardType.Equals(ExActionType.GetString(EActionType.Coins)) &&
				    !clientMarketingResult.Result.Response.Recurrents[i].RewardType.Equals(ExActionType.GetString(EActionType.Qr)))
				{
					continue;
				}

				input.Add(
					new Tuple<string, ModelRalbelixActions>(
						$"Постоянная акция: {clientMarketingResult.Result.Response.Recurrents[i].Name}",
						new ModelRalbelixActions(
							EClientMarketingType.Recurrents,
							clientMarketingResult.Result.Response.Recurrents[i].Name,
							modelRalbelixOrders.PhoneNumber,
							clientMarketingResult.Result.Response.Recurrents[i].Id,
							clientMarketingResult.Result.Response.Recurrents[i].ExternalId,
							clientMarketingResult.Result.Response.Recurrents[i].RewardType)
					));
			}

			for (var i = 0; i < clientMarketingResult.Result.Response.Contests.Count; i++)
			{
				if (!clientMarketingResult.Result.Response.Contests[i].RewardType.Equals(ExActionType.GetString(EActionType.Discount)) &&
				    !clientMarketingResult.Result.Response.Contests[i].RewardType.Equals(ExActionType.GetString(EActionType.Present)))
				{
					continue;
				}

				input.Add(
					new Tuple<string, ModelRalbelixActions>(
						$"Розыгрыш: {clientMarketingResult.Result.Response.Contests[i].Name}",
						new ModelRalbelixActions(
							EClientMarketingType.Contests,
							clientMarketingResult.Result.Response.Contests[i].Name,
							modelRalbelixOrders.PhoneNumber,
							clientMarketingResult.Result.Response.Contests[i].Id,
							clientMarketingResult.Result.Response.Contests[i].ExternalId,
							clientMarketingResult.Result.Response.Contests[i].RewardType)
					));
			}
		}

		/// <summary>
		/// Does nothing: no hold or transaction is released here.
		/// </summary>
		public void EmergencyCancelPayment(
			decimal sum,
			Guid? orderId,
			Guid paymentTypeId,
			Guid transactionId,
			IPointOfSale pointOfSale,
			IUser cashier,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context)
		{
		}

		/// <summary>
		/// Reverses Pay in two steps, reading the transaction ids Pay stored. First it withdraws
		/// the points the accrual added, then it adds back the points that were redeemed. Rollback
		/// data is rewritten after the first step with the accrual id cleared, so a retry after the
		/// second step fails does not withdraw the accrual twice.
		/// </summary>
		public void ReturnPayment(
			decimal sum,
			Guid? orderId,
			Guid paymentTypeId,
			Guid transactionId,
			IPointOfSale pointOfSale,
			IUser cashier,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context)
		{
			try
			{
				PluginContext.Log.InfoFormat("(Ralbelix) Return payment for order ({0})", orderId);

				// Rollback data is written by Pay. Without a phone number there is nothing to
				// return.
				var rollbackData = context.GetRollbackData<ModelRollbackData>();
				if (rollbackData == null || string.IsNullOrEmpty(rollbackData.PhoneNumber))
				{
					return;
				}

				// Without an accrual id (the accrual failed, was skipped or was already taken back)
				// only the redeemed points are returned.
				ApiResult<DtoFindTransaction> findTransaction = null;
				if (!string.IsNullOrEmpty(rollbackData.AddCoinsTransactionId))
				{
					findTransaction = _ralbelixPosWebApi.FindTransaction(rollbackData.AddCoinsTransactionId, Settings.Default.Pin);
					if (!findTransaction.Status)
					{
						PluginContext.Log.Error($"Failed to return payment. OrderId: {orderId}");
						throw new PaymentActionFailedException("Не удалось выполнить возврат. Проверьте соединение с сетью интернет.");
					}

					// The amount and phone come from the service's own record of the transaction,
					// not from the order.
					var withdrawCoins = _ralbelixPosWebApi.WithdrawCoins(findTransaction.Result.Response.Coins, findTransaction.Result.Response.Phone, Settings.Default.Pin);
					if (!withdrawCoins.Status)
					{
						PluginContext.Log.Error($"Failed to return payment. OrderId: {orderId}");
						throw new PaymentActionFailedException("Не удалось выполнить возврат. Проверьте соединение с сетью интернет.");
					}

					context.SetRollbackData(new ModelRollbackData(findTransaction.Result.Response.Phone)
					{
						AddCoinsTransactionId = string.Empty,
						WithdrawCoinsTransactionId = rollbackData.WithdrawCoinsTransactionId
					});
				}

				// Nothing was redeemed, or it has already been returned.
				if (string.IsNullOrEmpty(rollbackData.WithdrawCoinsTransactionId))
				{
					return;
				}

				findTransaction = _ralbelixPosWebApi.FindTransaction(rollbackData.WithdrawCoinsTransactionId, Settings.Default.Pin);
				if (!findTransaction.Status)
				{
					PluginContext.Log.Error($"Failed to return payment. OrderId: {orderId}");
					throw new PaymentActionFailedException("Не удалось выполнить возврат. Проверьте соединение с сетью интернет.");
				}

				// Math.Abs makes the amount positive whatever sign the withdrawal transaction
				// carries.
				var addCoins = _ralbelixPosWebApi.AddCoins(findTransaction.Result.Response.Phone, Math.Abs(findTransaction.Result.Response.Coins), Settings.Default.Pin);
				if (!addCoins.Status)
				{
					PluginContext.Log.Error($"Failed to return payment. OrderId: {orderId}");
					throw new PaymentActionFailedException("Не удалось выполнить возврат. Проверьте соединение с сетью интернет.");
				}

				// Both ids are cleared, so a repeated return does nothing.
				context.SetRollbackData(new ModelRollbackData(findTransaction.Result.Response.Phone)
				{
					AddCoinsTransactionId = string.Empty,
					WithdrawCoinsTransactionId = string.Empty
				});

				viewManager.ShowOkPopup("Информация", "Клиенту " + rollbackData.PhoneNumber + " были успешно возвращены баллы.");
			}
			catch (PaymentActionFailedException ex)
			{
				throw new PaymentActionFailedException(ex.Message);
			}
			catch (Exception ex)
			{
				// Unlike CollectData, every exception here ends as a failure, so a return is never
				// reported as done when it wasn't.
				PluginContext.Log.Error($"{ex}");
				throw new PaymentActionFailedException(ex.Message);
			}
		}

		public bool OnPreliminaryPaymentEditing(
			IOrder order,
			IPaymentItem paymentItem,
			IUser cashier,
			IOperationService operationService,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context)
		{
			// Always allows editing the payment.
			return true;
		}

		public void EmergencyCancelPaymentSilently(
			decimal sum,
			Guid? orderId,
			Guid paymentTypeId,
			Guid transactionId,
			IPointOfSale pointOfSale,
			IUser cashier,
			IReceiptPrinter printer,
			IPaymentDataContext context)
		{
		}

		/// <summary>
		/// Returns false for every input, so silent payment isn't offered. Both PaySilently
		/// overloads throw NotSupportedException.
		/// </summary>
		[Pure]
		public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
		{
			return false;
		}

		/// <summary>
		/// An HTTP OK with a false status means the client isn't registered, and that is a failure.
		/// A true status returns the result. Any other outcome counts as the service being
		/// unreachable: the cashier chooses between going on offline (null is returned) and
		/// stopping (failure).
		/// </summary>
		private ApiResult<DtoFindClient> FindClientHandler(string phoneNumber, Guid orderId, IViewManager viewManager)
		{
			var apiResult = _ralbelixPosWebApi.FindClient(phoneNumber, Settings.Default.Pin);

			try
			{
				if (apiResult.StatusCode == HttpStatusCode.OK && !apiResult.Status)
				{
					throw new PaymentActionFailedException("Клиент не зарегестрирован в системе Ralbelix.");
				}

				if (apiResult.Status)
				{
					return apiResult;
				}

				_cacheRalbelixOrders.Delete(orderId);

				var resultChoose = viewManager.ShowYesNoPopup(
					"Предупреждение",
					"Возможно отсутствует соединение с интернетом или сервис Ralbelix не доступен.\n\n" +
					"Списание бонусных баллов не доступно. Баллы за заказы будут начислены позднее.\n\nПродолжить?");
				if (resultChoose)
				{
					// The sum is zero because the order total isn't final yet. The offline path of
					// OnPaymentAdded overwrites it with ResultSum.
					var modelRalbelixAddCoins = new ModelRalbelixAddCoins(phoneNumber, decimal.Zero);
					_cacheRalbelixAddCoinsOffline.AddOrUpdate(orderId, modelRalbelixAddCoins);
					return null;
				}

				_cacheRalbelixAddCoinsOffline.Delete(orderId);
				throw new PaymentActionFailedException("Операция прервана.");
			}
			catch (PaymentActionFailedException ex)
			{
				throw new PaymentActionFailedException(ex.Message);
			}
			catch (Exception ex)
			{
				// Any other exception is logged, and the API result is returned as received.
				PluginContext.Log.Error($"{ex}");
				return apiResult;
			}
		}

		/// <summary>
		/// Previews the points that the order sum would earn. On failure it uses the same fallback
		/// as FindClientHandler, but the queued accrual already carries the order's ResultSum.
		/// </summary>
		private ApiResult<DtoCalculateCharge> CalculateChargeHandler(string phoneNumber, IOrder order, IViewManager viewManager)
		{
			var apiResult = _ralbelixPosWebApi.CalculateCharge((float) order.ResultSum, phoneNumber, Settings.Default.Pin);

			try
			{
				if (apiResult.Status)
				{
					return apiResult;
				}

				_cacheRalbelixOrders.Delete(order.Id);

				var resultChoose = viewManager.ShowYesNoPopup(
					"Предупреждение",
					"Возможно отсутствует соединение с интернетом или сервис Ralbelix не доступен.\n\n" +
					"Списание бонусных баллов не доступно. Баллы за заказы будут начислены позднее.\n\n Продолжить?");
				if (resultChoose)
				{
					var modelRalbelixAddCoins = new ModelRalbelixAddCoins(phoneNumber, order.ResultSum);
					_cacheRalbelixAddCoinsOffline.AddOrUpdate(order.Id, modelRalbelixAddCoins);
					return null;
				}

				_cacheRalbelixAddCoinsOffline.Delete(order.Id);
				throw new PaymentActionFailedException("Операция прервана.");
			}
			catch (PaymentActionFailedException ex)
			{
				throw new PaymentActionFailedException(ex.Message);
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"{ex}");
				return apiResult;
			}
		}

		/// <summary>
		/// Reserves the points to redeem. The Response of a successful result is the hold id. On
		/// failure the fallback matches CalculateChargeHandler.
		/// </summary>
		private ApiResult<DtoHoldCoins> HoldCoinsHandler(float withdrawCoins, string phoneNumber, IOrder order, IViewManager viewManager)
		{
			var apiResult = _ralbelixPosWebApi.HoldCoins(withdrawCoins, phoneNumber, Settings.Default.Pin);

			try
			{
				if (apiResult.Status)
				{
					return apiResult;
				}

				_cacheRalbelixOrders.Delete(order.Id);

				var resultChoose = viewManager.ShowYesNoPopup(
					"Предупреждение",
					"Возможно отсутствует соединение с интернетом или сервис Ralbelix не доступен.\n\n" +
					"Списание бонусных баллов не доступно. Баллы за заказы будут начислены позднее.\n\n Продолжить?");
				if (resultChoose)
				{
					var modelRalbelixAddCoins = new ModelRalbelixAddCoins(phoneNumber, order.ResultSum);
					_cacheRalbelixAddCoinsOffline.AddOrUpdate(order.Id, modelRalbelixAddCoins);
					return null;
				}

				_cacheRalbelixAddCoinsOffline.Delete(order.Id);
				throw new PaymentActionFailedException("Операция прервана.");
			}
			catch (PaymentActionFailedException ex)
			{
				throw new PaymentActionFailedException(ex.Message);
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"{ex}");
				return apiResult;
			}
		}

		/// <summary>
		/// Detaches the scan handler and frees the wait handle. The null checks cover a constructor
		/// that failed partway.
		/// </summary>
		public void Dispose()
		{
			if (_keyboardListener != null)
				_keyboardListener.NewText -= QrCodeHandler;
			_qrReceived?.Dispose();
		}

		/// <summary>
		/// A null lifetime service keeps the remoted object alive without a lease timeout.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Refunds without an order are not supported.
		/// </summary>
		public void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
		{
			throw new NotSupportedException();
		}

		public void PaySilently(decimal sum, Guid orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Turns the hold into a real withdrawal and then accrues points for the sum. Offline
		/// orders and orders without a cache entry return without web calls.
		/// </summary>
		public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
			try
			{
				PluginContext.Log.Info($"(Ralbelix) Pay to OrderId: {order.Id} TransactionId: {transactionId}");

				var customData = context.GetCustomData<CustomData>();

				if (customData != null && customData.IsOfflineMode)
				{
					return;
				}

				if (!_cacheRalbelixOrders.TryGetById(order.Id, out var modelRalbelixOrders))
				{
					return;
				}

				// The cache entry is removed before any network call, and put back when the
				// withdrawal fails, so a Pay run again for this order tries it again.
				_cacheRalbelixOrders.Delete(order.Id);

				// Nothing to withdraw. Any accrual for this order was queued in OnPaymentAdded.
				if (modelRalbelixOrders.IsSavingUpCoins || modelRalbelixOrders.WithdrawCoins < 1f)
				{
					return;
				}

				if (string.IsNullOrEmpty(modelRalbelixOrders.IdHold))
				{
					PluginContext.Log.Error($"Failed to accrue points to the client: {modelRalbelixOrders.PhoneNumber}. OrderId: {order.Id}");
					throw new PaymentActionFailedException($"Нет данных для выполнения операции {order.Id}.");
				}

				// Completes the hold placed in OnPaymentAdded, using the same amount and phone.
				var withdrawCoins = _ralbelixPosWebApi.CompleteHold(
					modelRalbelixOrders.WithdrawCoins,
					modelRalbelixOrders.IdHold,
					modelRalbelixOrders.PhoneNumber,
					Settings.Default.Pin);
				if (!withdrawCoins.Status)
				{
					PluginContext.Log.Error($"Failed to withdraw points to the client: {modelRalbelixOrders.PhoneNumber}. OrderId: {order.Id}");
					_cacheRalbelixOrders.AddOrUpdate(order.Id, modelRalbelixOrders);
					throw new PaymentActionFailedException(
						$"Не удалось списать баллы с клиента для заказа {order.Id}. Проверьте соединение с сетью интернет.");
				}

				// ReturnPayment reads this to give the redeemed points back.
				context.SetRollbackData(new ModelRollbackData(modelRalbelixOrders.PhoneNumber)
				{
					PhoneNumber = modelRalbelixOrders.PhoneNumber,
					WithdrawCoinsTransactionId = withdrawCoins.Result.Response.TransactionId
				});

				// With no order sum there is nothing to accrue.
				if (modelRalbelixOrders.Sum <= decimal.Zero)
				{
					return;
				}

				var addPointsReturnCoins = _ralbelixPosWebApi.AddPointsReturnCoins(
					(float) modelRalbelixOrders.Sum,
					modelRalbelixOrders.PhoneNumber,
					Settings.Default.Pin);
				// A failed accrual doesn't fail the payment. It is queued with the order's
				// ResultSum, and the rollback data keeps only the withdrawal id.
				if (!addPointsReturnCoins.Status)
				{
					PluginContext.Log.Error($"Failed to accrue points to the client: {modelRalbelixOrders.PhoneNumber}. OrderId: {order.Id}");
					var modelRalbelixAddCoins = new ModelRalbelixAddCoins(modelRalbelixOrders.PhoneNumber, order.ResultSum);
					_cacheRalbelixAddCoinsOffline.AddOrUpdate(order.Id, modelRalbelixAddCoins);
					return;
				}

				// Read back so the withdrawal id is kept while the accrual id is added.
				var rollbackData = context.GetRollbackData<ModelRollbackData>();
				context.SetRollbackData(new ModelRollbackData(rollbackData.PhoneNumber)
				{
					AddCoinsTransactionId = addPointsReturnCoins.Result.Response.TransactionId,
					WithdrawCoinsTransactionId = rollbackData.WithdrawCoinsTransactionId
				});
			}
			catch (PaymentActionFailedException ex)
			{
				throw new PaymentActionFailedException(ex.Message);
			}
			catch (Exception ex)
			{
				// Every exception here ends as a failure, so the host doesn't finish a payment
				// whose withdrawal is in doubt.
				PluginContext.Log.Error($"{ex}");
				throw new PaymentActionFailedException(ex.Message);
			}
		}

		/// <summary>
		/// Refunds without an order are not supported in this overload either.
		/// </summary>
		public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
		{
			throw new NotSupportedException();
		}

		public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
		{
			throw new NotSupportedException();
		}
	}
}
