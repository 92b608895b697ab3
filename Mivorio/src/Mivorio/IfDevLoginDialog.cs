/*
 * Shows a developer login panel where the tester picks a server and a user id, then hides itself
 * with both as the return value. OnShow wires the buttons and fills the id field with the string
 * saved under "lastUserId" in PlayerPrefs. Each server button hides the dialog with a Tuple whose
 * first item is the host and whose second is the id text.
 */
using System;
using Akka.Interfaced;
using Domain;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mivorio
{
	public class IfDevLoginDialog : UiDialog
	{
		private Button _local;
		private Button _m1;
		private Button _custom;
		private Button _aws;
		private Button _reset;
		private InputField _idInput;
		private InputField _serverInput;

		public override void OnShow(object param)
		{
			base.OnShow(param);

			_local = TransformExt.FindChildDeep(transform, "Close").GetComponent<Button>();
			_local.onClick.AddListener(OnCloseButtonClick);

			_local = TransformExt.FindChildDeep(transform, "Local").GetComponent<Button>();
			_local.onClick.AddListener(OnLocalButtonClick);

			_m1 = TransformExt.FindChildDeep(transform, "M1").GetComponent<Button>();
			_m1.onClick.AddListener(OnM1ButtonClick);

			_custom = TransformExt.FindChildDeep(transform, "Custom").GetComponent<Button>();
			_custom.onClick.AddListener(OnCustomButtonClick);

			_aws = TransformExt.FindChildDeep(transform, "Aws").GetComponent<Button>();
			_aws.onClick.AddListener(OnAwsButtonClick);

			_reset = TransformExt.FindChildDeep(transform, "Reset").GetComponent<Button>();
			_reset.onClick.AddListener(OnResetButtonClick);

			_idInput = TransformExt.FindChildDeep(transform, "IdInput").GetComponent<InputField>();
			_serverInput = TransformExt.FindChildDeep(transform, "ServerInput").GetComponent<InputField>();

			string lastUserId = PlayerPrefs.GetString("lastUserId");
			_idInput.text = lastUserId;
		}

		/// <summary>
		/// Hides with a null return value instead of a Tuple.
		/// </summary>
		private void OnCloseButtonClick()
		{
			Hide();
		}

		/// <summary>
		/// The id is read from the field at click time, so edits made after OnShow are included.
		/// </summary>
		private void OnLocalButtonClick()
		{
			Hide(new Tuple<string, string>("127.0.0.1", _idInput.text));
		}

		private void OnM1ButtonClick()
		{
			Hide(new Tuple<string, string>("192.168.0.10", _idInput.text));
		}

		private void OnAwsButtonClick()
		{
		}

		/// <summary>
		/// Custom passes whatever is in the server field as the host, where Local and M1 pass fixed
		/// hosts.
		/// </summary>
		private void OnCustomButtonClick()
		{
			Hide(new Tuple<string, string>(_serverInput.text, _idInput.text));
		}

		private void OnResetButtonClick()
		{
			G.ResetIid();
		}

		public override void Hide(object returnValue = null)
		{
			base.Hide(returnValue);
		}
	}
}
