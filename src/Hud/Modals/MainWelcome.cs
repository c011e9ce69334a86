/*
 * Welcome modal that always makes its content object visible when opened, offers buttons that open
 * external pages in the browser, and lets the player hide the intro for good by recording it as
 * seen.
 */
using Game.Context;
using Game.Score;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Modals {
		public class MainWelcome : AbstractModal
		{
				public GameObject EaContent;

				public override void Show() {
						EaContent.SetActive( true );

						base.Show();
				}

				public void ClickRelease() {
						Application.OpenURL( "https://store.steampowered.com/news/app/1124180/view/3061861227764226446" );
				}

				public void ClickDiscord() {
						Application.OpenURL( "https://go.example/CommunityDiscord" );
				}

				public void DoNotShowClicked() {
						PlayerSettings.IntroTextSeen();
						Hide();
				}
		}
}
