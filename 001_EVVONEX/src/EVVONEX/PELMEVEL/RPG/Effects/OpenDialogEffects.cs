using System;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Script effect "open_friend_dialog": the friends screen of the local player.
	/// </summary>
	[ProtoName("open_friend_dialog")]
	public class OpenFriendDialogEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			RPGSim sim = EVVONEX.Hammer.Hammer.Sim;
			UIManager.Instance.PushDialog<SocialDialog>(new SocialDialog.SetupState
			{
				Sim = sim,
				SocialMed = new SocialMediator(sim.Player, sim.PlayerFriendList, sim.IgnoreList, EVVONEX.Hammer.Hammer.Session),
			});
		}
	}

	/// <summary>
	/// Script effect "open_shop_dialog": the shop (by its name, "town" by default); source names
	/// what opened it.
	/// </summary>
	[ProtoName("open_shop_dialog")]
	public class OpenShopDialogEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@shop", Parse.As.Type)]
		public Expression Shop;

		[ProtoSchema("@source", Parse.As.Type)]
		public Expression Source;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Shop != null) serializer_.SerializeMember("Shop", Shop);
			if (Source != null) serializer_.SerializeMember("Source", Source);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Shop": Shop = (Expression)value_; break;
				case "Source": Source = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			UIManager.Instance.PushShopDialog(new ShopDialog.SetupState(Shop.EvaluateAs(context_, "town")) { sourceTag = Source.EvaluateAs<string>(context_) });
		}
	}

	/// <summary>
	/// Script effect "profile": the profile of the player with the given id, or the local one,
	/// open at the given tab.
	/// </summary>
	[ProtoName("profile")]
	public class ProfileEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@player", Parse.As.Type)]
		public Expression Player;

		[ProtoSchema("@tab", Parse.As.Type)]
		public Expression Tab;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Player != null) serializer_.SerializeMember("Player", Player);
			if (Tab != null) serializer_.SerializeMember("Tab", Tab);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Player": Player = (Expression)value_; break;
				case "Tab": Tab = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var tab = Tab.EvaluateAs(context_, "profile");
			var bfid = Player.EvaluateAs<long>(context_, 0);
			if (bfid != 0) PlayerProfileDialog.ShowProfileForPlayer(bfid, tab);
			else PlayerProfileDialog.ShowProfileForLocal(tab);
		}
	}

	/// <summary>
	/// Script effect "open_url": hands the address to the device's browser.
	/// </summary>
	[ProtoName("open_url")]
	public class OpenUrlEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@url", Parse.As.Type)]
		public Expression Url;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Url != null) serializer_.SerializeMember("Url", Url);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Url") Url = (Expression)value_;
			else base.Deserialize(version_, member_, value_);
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			Open(context_);
		}

		protected virtual void Open(IScriptInspectable context_)
		{
			var url = Url.EvaluateAs<string>(context_);
			if (!url.IsNullOrEmpty()) Application.OpenURL(url);
		}
	}

	/// <summary>
	/// Script effect "rate_app": asks the player to rate the game and, on OK, opens the store page
	/// at url. Once answered OK it never asks again.
	/// </summary>
	[ProtoName("rate_app")]
	public class RateAppEffect : OpenUrlEffect
	{
		protected override void Open(IScriptInspectable context_)
		{
			if (PlayerPrefs.GetInt("rate_app_done", 0) != 0) return;
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RPGData.LocString("rate_app_title"), RPGData.LocString("rate_app_message"), () => {
				PlayerPrefs.SetInt("rate_app_done", 1);
				base.Open(context_);
			}, null);
		}
	}

	/// <summary>
	/// Script effect "rave_prompt": asks the player to sign in to a social account and, on OK,
	/// opens the sign-in screen.
	/// </summary>
	[ProtoName("rave_prompt")]
	public class RavePromptEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RPGData.LocString("rave_prompt_title"), RPGData.LocString("rave_prompt_message"), () => EVVONEX.Hammer.Hammer.ShowRave(), null);
		}
	}

	/// <summary>
	/// Script effect "quit_to_title": back to the title screen, which waits for a tap.
	/// </summary>
	[ProtoName("quit_to_title")]
	public class QuitToTitleEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			UIManager.Instance.ShowTitleDialog(true);
		}
	}

	/// <summary>
	/// Script effect "token_toaster": shows the toast control (by default the "token_toaster"
	/// control of the loaded data) for a character on the UI root, and removes it after duration
	/// (3 s by default).
	/// </summary>
	[ProtoName("token_toaster")]
	public class TokenToasterEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@character", Parse.As.Type)]
		public Expression Character;

		[ProtoSchema("@control", Parse.As.Type)]
		public Expression Control;

		[ProtoSchema("@duration", Parse.As.Type)]
		public Expression Duration;

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Character != null) serializer_.SerializeMember("Character", Character);
			if (Control != null) serializer_.SerializeMember("Control", Control);
			if (Duration != null) serializer_.SerializeMember("Duration", Duration);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Character": Character = (Expression)value_; break;
				case "Control": Control = (Expression)value_; break;
				case "Duration": Duration = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			var value = Control.EvaluateAs<object>(context_, "token_toaster");
			var proto = value as ProtoControl ?? RPGData.LoadedData.Controls.GetOrDefault(value as string);
			if (proto == null) throw new InvalidOperationException("Unable to find control: " + value);

			var context = new Context(context_);
			context.Set("rpg_char", Character.EvaluateOrGet<RPGCharacter>(context_, "rpg_char"));
			var seconds = (float)Duration.EvaluateAs(context_, TimeSpan.FromSeconds(3)).TotalSeconds;
			proto.Instantiate(dfGUIManager.Default, context, toast => UnityEngine.Object.Destroy(toast.gameObject, seconds));
		}
	}
}
