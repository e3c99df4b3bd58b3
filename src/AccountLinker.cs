/*
 * Links the current game account to a social login in two network rounds. ProccessAccountLink
 * first sends a DRY_RUN request, and the LinkAccountResult it gets back decides the next step.
 * RESULT_EXISTS asks the user to keep local or remote progress, RESULT_SWAP asks for confirmation,
 * and RESULT_NOT_EXISTS goes straight to an ADD request. DoMainRequest sends the chosen action
 * through a second handler, which reports success only after both a linked result and a
 * GameAccountInfo packet have arrived. Each handler hooks NetworkManager packets and its
 * disconnect event when it is built, and unhooks them before it invokes its callback.
 */
using System;
using MiriZa.SDK.Localization;
using UI.Windows.Popups;
using UniRx;
using UniRx.Async;
using UnityEngine;

public class AccountLinker
{
	/// <summary>
	/// One-shot listener for the DRY_RUN request; the outer class reads its result fields from
	/// inside DoneHandler.
	/// </summary>
	private class AccountLinkDryRunHandler
	{
		/// <summary>
		/// Callbacks start as empty delegates, so invoking one that was never assigned does not
		/// throw.
		/// </summary>
		public Action DoneHandler = delegate
		{
		};

		public Action FailHandler = delegate
		{
		};

		public string userId;

		public string accessToken;

		public string fullName;

		/// <summary>
		/// Stays RESULT_UNKNOWN_ERROR until a LinkAccountResult packet overwrites it.
		/// </summary>
		public LinkAccountResult.ResultType resultType = LinkAccountResult.ResultType.RESULT_UNKNOWN_ERROR;

		/// <summary>
		/// The level the server reports, shown as the remote level in the merge popup and the swap
		/// text.
		/// </summary>
		public int resultLevel;

		public RequestLinkAccount.SocialType socialType;

		public AccountLinkDryRunHandler(RequestLinkAccount.SocialType socialType)
		{
			this.socialType = socialType;
			// Hooks are registered in the constructor, so they are already in place when
			// SendRequest is called.
			Init();
		}

		private void Init()
		{
			NetworkManager.Instance.AddPacketHook(typeof(LinkAccountResult), OnReceiveLinkAccountResult);
			NetworkManager.DisconnectHandler += OnDisconnect;
		}

		private void Clear()
		{
			NetworkManager.Instance.RemovePacketHook(typeof(LinkAccountResult), OnReceiveLinkAccountResult);
			NetworkManager.DisconnectHandler -= OnDisconnect;
		}

		private void OnReceiveLinkAccountResult(Packet pack)
		{
			LinkAccountResult linkAccountResult = (LinkAccountResult)pack;
			resultType = linkAccountResult.result;
			resultLevel = linkAccountResult.level;
			// Unhooking before the callbacks matters because DoneHandler may start a second
			// request whose LinkAccountResult must reach only the new add handler, not this one.
			Clear();
			// Only RESULT_UNKNOWN_ERROR counts as failure here; every other type goes to
			// DoneHandler, which branches on it.
			if (linkAccountResult.result == LinkAccountResult.ResultType.RESULT_UNKNOWN_ERROR)
			{
				FailHandler();
			}
			else
			{
				DoneHandler();
			}
		}

		private void OnDisconnect()
		{
			Clear();
			FailHandler();
		}

		public void SendRequest()
		{
			// A false return from SendPacket is handled like a disconnect: the handler unhooks
			// itself and fails.
			if (!NetworkManager.Instance.SendPacket(RequestLinkAccount.MakeRequest(socialType, RequestLinkAccount.ActionType.DRY_RUN, userId, accessToken, fullName)))
			{
				OnDisconnect();
			}
		}
	}

	/// <summary>
	/// Sends the chosen link action and succeeds only when RESULT_LINKED and a GameAccountInfo
	/// packet have both arrived, in either order.
	/// </summary>
	private class AccountLinkAddHandler
	{
		public Action DoneHandler = delegate
		{
		};

		public Action FailHandler = delegate
		{
		};

		public string userId;

		public string accessToken;

		public string fullName;

		public LinkAccountResult.ResultType resultType = LinkAccountResult.ResultType.RESULT_UNKNOWN_ERROR;

		public int resultLevel;

		/// <summary>
		/// Access key returned with the result; DoneHandler of the outer class checks it for null
		/// or empty.
		/// </summary>
		public string resultToken;

		private RequestLinkAccount.ActionType actionType;

		private RequestLinkAccount.SocialType socialType;

		private bool receiveGameAccountInfo;

		private bool resultOk;

		public AccountLinkAddHandler(RequestLinkAccount.SocialType socialType, RequestLinkAccount.ActionType actionType)
		{
			this.socialType = socialType;
			this.actionType = actionType;
			Init();
		}

		private void Init()
		{
			NetworkManager.Instance.AddPacketHook(typeof(GameAccountInfo), OnReceiveGameAccountInfo);
			NetworkManager.Instance.AddPacketHook(typeof(LinkAccountResult), OnReceiveLinkAccountResult);
			NetworkManager.DisconnectHandler += OnDisconnect;
		}

		private void Clear()
		{
			NetworkManager.Instance.RemovePacketHook(typeof(GameAccountInfo), OnReceiveGameAccountInfo);
			NetworkManager.Instance.RemovePacketHook(typeof(LinkAccountResult), OnReceiveLinkAccountResult);
			NetworkManager.DisconnectHandler -= OnDisconnect;
		}

		private void OnReceiveLinkAccountResult(Packet pack)
		{
			LinkAccountResult linkAccountResult = (LinkAccountResult)pack;
			resultType = linkAccountResult.result;
			resultLevel = linkAccountResult.level;
			resultToken = linkAccountResult.accountAccessKey;
			// Any result other than RESULT_LINKED unhooks and fails at once, even if
			// GameAccountInfo has already arrived.
			if (linkAccountResult.result == LinkAccountResult.ResultType.RESULT_LINKED)
			{
				resultOk = true;
				CheckReceiveGameAccountInfo();
			}
			else
			{
				Clear();
				FailHandler();
			}
		}

		/// <summary>
		/// Both packet handlers call this, and Done fires only once both flags are set. For
		/// example, GameAccountInfo may arrive first and fail the check, then RESULT_LINKED sets
		/// resultOk and passes it.
		/// </summary>
		private void CheckReceiveGameAccountInfo()
		{
			if (receiveGameAccountInfo && resultOk)
			{
				Clear();
				DoneHandler();
			}
		}

		/// <summary>
		/// The packet content is not read; only its arrival is recorded.
		/// </summary>
		private void OnReceiveGameAccountInfo(Packet pack)
		{
			receiveGameAccountInfo = true;
			CheckReceiveGameAccountInfo();
		}

		private void OnDisconnect()
		{
			Clear();
			FailHandler();
		}

		public void SendRequest()
		{
			if (!NetworkManager.Instance.SendPacket(RequestLinkAccount.MakeRequest(socialType, actionType, userId, accessToken, fullName)))
			{
				OnDisconnect();
			}
		}
	}

	/// <summary>
	/// Outcome callbacks for callers; SettingsVKAccountUI adds to them with +=.
	/// </summary>
	public Action LinkerSuccessCallback = delegate
	{
	};

	public Action LinkerCanceledCallback = delegate
	{
	};

	public void ProccessAccountLink(RequestLinkAccount.SocialType socialType, string userId, string accessToken, string fullName)
	{
		AccountLinkDryRunHandler handler = new AccountLinkDryRunHandler(socialType)
		{
			accessToken = accessToken,
			userId = userId,
			fullName = fullName
		};
		// The dry-run result chooses among the merge popup, a direct ADD, or the swap popup.
		handler.DoneHandler = delegate
		{
			if (handler.resultType == LinkAccountResult.ResultType.RESULT_EXISTS)
			{
				// The local level comes from GameBoard.accInfo and the remote level from the
				// dry-run reply.
				int localLevel = GameBoard.accInfo.level;
				int remoteLevel = handler.resultLevel;
				ShowMergeConfirmPopup(handler, localLevel, remoteLevel);
			}
			else if (handler.resultType == LinkAccountResult.ResultType.RESULT_NOT_EXISTS)
			{
				DoMainRequest(handler, RequestLinkAccount.ActionType.ADD);
			}
			else if (handler.resultType == LinkAccountResult.ResultType.RESULT_SWAP)
			{
				ShowSwapConfirmPopup(handler);
			}
		};
		handler.FailHandler = delegate
		{
			LinkerCanceledCallback();
		};
		handler.SendRequest();
	}

	private async void ShowMergeConfirmPopup(AccountLinkDryRunHandler handler, int localLevel, int remoteLevel)
	{
		var localPopup = await App.UI.ResolveWindow<CAccountMergePopup>();
		var localSettings = new AccountMergePopupSettings
		{
			AcceptLocalEnabled = localLevel > remoteLevel,
			AcceptLocal = string.Format(TranslationManager.GetTranslation("popup.mergeaccount.acceptlocal"), localLevel),
			AcceptRemote = string.Format(TranslationManager.GetTranslation("popup.mergeaccount.acceptremote"), remoteLevel)
		};
		var result = await localPopup.OpenAndResultAsync(localSettings).GetAwaiter();
		switch (result)
		{
		case AccountMergePopupResult.AcceptLocal:
			DoMainRequest(handler, RequestLinkAccount.ActionType.ACCEPT_LOCAL);
			break;
		case AccountMergePopupResult.AcceptRemote:
			DoMainRequest(handler, RequestLinkAccount.ActionType.ACCEPT_REMOTE);
			break;
		// Any popup result other than the two accept choices cancels the link.
		default:
			LinkerCanceledCallback();
			break;
		}
	}

	private async void ShowSwapConfirmPopup(AccountLinkDryRunHandler handler)
	{
		var popup = await App.UI.ResolveWindow<CCommonPopup>();
		// The remote account level is formatted into the translated swap warning.
		var text = string.Format(TranslationManager.GetTranslation("popup.swapaccount"), handler.resultLevel);
		var result = await popup.OpenAndResultAsync(CommonPopupSettings.OkCancel(text)).GetAwaiter();
		if (result == CommonPopupResult.Ok)
		{
			DoMainRequest(handler, RequestLinkAccount.ActionType.SWAP);
		}
		else
		{
			LinkerCanceledCallback();
		}
	}


	/// <summary>
	/// Copies the credentials and social type from the dry-run handler into a new add handler, so
	/// the second request uses the same login data.
	/// </summary>
	private void DoMainRequest(AccountLinkDryRunHandler handler, RequestLinkAccount.ActionType actionType)
	{
		AccountLinkAddHandler addHandler = new AccountLinkAddHandler(handler.socialType, actionType)
		{
			accessToken = handler.accessToken,
			userId = handler.userId,
			fullName = handler.fullName
		};
		addHandler.DoneHandler = delegate
		{
			// A returned access key is stored in SettingsManager.userAccessToken, then success is
			// signalled, then the connection is dropped; the add handler has already unhooked
			// itself before DoneHandler runs.
			if (!string.IsNullOrEmpty(addHandler.resultToken))
			{
				SettingsManager.userAccessToken = addHandler.resultToken;
				LinkerSuccessCallback();
				NetworkManager.Disconnect();
			}
			else
			{
				LinkerSuccessCallback();
			}
		};
		addHandler.FailHandler = delegate
		{
			LinkerCanceledCallback();
		};
		addHandler.SendRequest();
	}
}
