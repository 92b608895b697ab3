/*
 * Runs a tapping mini game: a three-second countdown, then twenty seconds in which each tap may
 * earn a gem or a ticket, then it reports the tap count and loads "GameScene". Awake reads the
 * game id, ProcessGame drives the timing and the button's enabled state, and Update redraws the
 * running totals every frame.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Mivorio
{
	public class IfTouchMe : MonoBehaviour
	{
		private Button _mainButton;
		private Text _mainText;
		private Text _stateText;
		private Text _remainText;

		private int _clickCount;
		private int _gemCount;
		private int _ticketCount;
		private int _gameId;

		private void Awake()
		{
			_mainButton = transform.Find("Main").GetComponent<Button>();
			_mainButton.onClick.AddListener(OnMainButtonClick);
			_mainText = _mainButton.transform.Find("Text").GetComponent<Text>();
			_stateText = _mainButton.transform.Find("State").GetComponent<Text>();
			_remainText = _mainButton.transform.Find("Remain").GetComponent<Text>();

			_gameId = G.MainContext.CurrentMiniGameContext.GameId;
		}

		private void Start()
		{
			StartCoroutine(ProcessGame());
		}

		private void Update()
		{
			_stateText.text = string.Format("Click = {0}\r\nGem = {1}\r\nTicket = {2}", _clickCount, _gemCount, _ticketCount);
		}

		private void OnMainButtonClick()
		{
			++_clickCount;

			int gemInc = 0;
			int ticketInc = 0;

			// Range(0, 100) on ints yields 0 to 99. A gem comes with a 10% chance (0–9) and a
			// ticket with 14% (86–99), and one tap can earn both.
			if (UnityEngine.Random.Range(0, 100) < 10)
			{
				++gemInc;
			}
			if (UnityEngine.Random.Range(0, 100) > 85)
			{
				++ticketInc;
			}

			if (gemInc > 0 || ticketInc > 0)
			{
                // Sent without waiting for a reply. The local totals below grow whatever the
                // server does.
                G.User.WithNoReply().IncMiniGameReward(_gameId, gemInc, ticketInc, ticketInc);
			}

			_gemCount += gemInc;
			_ticketCount += ticketInc;
		}

		private IEnumerator ProcessGame()
		{
			_mainButton.interactable = false;
			_remainText.text = string.Empty;

			int readySpan = 3;
			float readySpanF = readySpan;
			float readyStart = Time.time;
			while (true)
			{
				float elapsed = Time.time - readyStart;
				if (elapsed > readySpanF)
				{
					break;
				}
				// Shows the whole seconds left: at 1.4 seconds in, it shows 3 - 1 = 2.
				_mainText.text = string.Format("Ready!!!\r\n{0}", 3 - (int)(Time.time - readyStart));
				yield return null;
			}

			_mainText.text = "Touch Me!!!";
			_mainButton.interactable = true;

			int playSpan = 20;
			float playSpanF = playSpan;
			float playStart = Time.time;
			while (true)
			{
				float elapsed = Time.time - playStart;
				if (elapsed > playSpanF)
				{
					break;
				}
				_remainText.text = string.Format("{0}", playSpan - (int)(Time.time - playStart));
				yield return null;
			}

			_mainButton.interactable = false;
			_remainText.text = string.Empty;

			// The button is already disabled, so the count sent here cannot change during the stop
			// call.
			yield return MiniGameProcessor.ProcessStopMiniGame(_clickCount);

			SceneManager.LoadScene("GameScene");
		}
	}
}
