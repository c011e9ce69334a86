/*
 * Opens the game's community, store, workshop, translation and legal pages from UI buttons. Most
 * calls go through OpenUrl, which uses the Steam overlay when it is enabled and the system browser
 * otherwise. A few always use the system browser. Workshop items are addressed by file id and
 * player profiles by SteamId.
 */
using Game.Context;
using Steamworks;
using UnityEngine;

namespace Game.Hud
{
    public class SocialLinks : MonoBehaviour , ISocialLinks
    {
        public void OpenDiscord()
        {
            Application.OpenURL("https://discord.gg/DISCORD_INVITE_CODE");
        }
        
        public void OpenDiscordMapsShare()
        {
            Application.OpenURL("https://discord.com/channels/DISCORD_SERVER_ID/DISCORD_CHANNEL_ID");
        }

        public void OpenTwitter()
        {
            Application.OpenURL("https://twitter.com/ExampleStudioGame");
        }

        public void OpenSteamPage()
        {
            OpenUrl("https://store.steampowered.com/app/STEAM_APP_ID/Rail_Route/");
        }

        public void OpenSteamWorkshop()
        {
            OpenUrl("https://steamcommunity.com/app/STEAM_APP_ID/workshop/");
        }

        public void OpenSteamWorkshop(ulong fileId)
        {
            OpenUrl($"https://steamcommunity.com/sharedfiles/filedetails/?id={fileId}");
        }

        /// <summary>
        /// Passes a steam protocol address for the item page; like the others it goes through
        /// OpenUrl, so without the overlay it is handed to Application.OpenURL.
        /// </summary>
        public void OpenSteamWorkshopInOverlay(ulong fileId)
        {
            OpenUrl($"steam://url/CommunityFilePage/{fileId}");
        }

        public void OpenSteamWorkshopTerms()
        {
            OpenUrl($"https://steamcommunity.com/sharedfiles/workshoplegalagreement");
        }

        /// <summary>
        /// Opens the profile dialog inside the overlay when available, otherwise the community
        /// profile page in the browser, built from the id.
        /// </summary>
        public void OpenSteamProfilePage(SteamId steamId)
        {
            if (SteamUtils.IsOverlayEnabled)
            {
                SteamFriends.OpenUserOverlay(steamId, "steamid");
            }
            else
            {
                Application.OpenURL($"https://steamcommunity.com/profiles/{steamId}");
            }
        }

        public void OpenUgcTerms()
        {
            OpenUrl("https://game-studio.example/license-agreement-for-user-generated-content");
        }

        public void OpenTranslations()
        {
            Application.OpenURL("https://translate.game-studio.example/");
        }

        public void OpenRailRoute()
        {
            OpenUrl("https://store.steampowered.com/app/STEAM_APP_ID/Rail_Route/");
        }
        
        public void OpenRailRouteJozic()
        {
            OpenUrl("https://store.steampowered.com/app/STEAM_DLC_APP_ID/Rail_Route_The_Story_of_Jozic/");
        }

        /// <summary>
        /// Single routing point for overlay-aware pages: the overlay when SteamUtils reports it
        /// enabled, Application.OpenURL otherwise.
        /// </summary>
        private void OpenUrl(string url)
        {
            if (SteamUtils.IsOverlayEnabled)
            {
                SteamFriends.OpenWebOverlay(url);
            }
            else
            {
                Application.OpenURL(url);
            }
        }
    }
}
