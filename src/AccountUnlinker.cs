/*
 * Sends a request to unlink a social account and reports back once, when the server answers or the
 * connection drops. The private handler hooks the GameAccountInfo packet and the disconnect event
 * when it is built, then sends the request. Whichever event fires first unhooks both before
 * calling its callback, so the other event no longer reaches it. The public class sends both
 * outcomes to the single LinkerCallback, so callers cannot tell success from failure.
 */
using System;
using UnityEngine;

public class AccountUnlinker
{
	private class AccountUnlinkHandler
	{
		private RequestLinkAccount.SocialType socialType;

		public Action DoneHandler = delegate
		{
		};

		public Action FailHandler = delegate
		{
		};

		public AccountUnlinkHandler(RequestLinkAccount.SocialType socialType)
		{
			this.socialType = socialType;
			Init();
		}

		private void Init()
		{
			NetworkManager.Instance.AddPacketHook(typeof(GameAccountInfo), OnReceiveGameAccountInfo);
			NetworkManager.DisconnectHandler += OnDisconnect;
		}

		private void Clear()
		{
			NetworkManager.Instance.RemovePacketHook(typeof(GameAccountInfo), OnReceiveGameAccountInfo);
			NetworkManager.DisconnectHandler -= OnDisconnect;
		}

		private void OnReceiveGameAccountInfo(Packet pack)
		{
			Clear();
			DoneHandler();
		}

		private void OnDisconnect()
		{
			Clear();
			FailHandler();
		}

		public void SendRequest()
		{
			// A failed send takes the disconnect path at once, so the hooks are removed and
			// FailHandler runs without waiting for any packet.
			if (!NetworkManager.Instance.SendPacket(RequestUnlinkAccount.MakeRequest(socialType)))
			{
				OnDisconnect();
			}
		}
	}

	public Action LinkerCallback = delegate
	{
	};

	public void ProccessAccountUnlink(RequestLinkAccount.SocialType socialType)
	{
		AccountUnlinkHandler accountUnlinkHandler = new AccountUnlinkHandler(socialType);
		accountUnlinkHandler.DoneHandler += delegate
		{
			LinkerCallback();
		};
		accountUnlinkHandler.FailHandler += delegate
		{
			LinkerCallback();
		};
		accountUnlinkHandler.SendRequest();
	}
}
