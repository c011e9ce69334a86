/*
 * Decides which station tracks and autoblocks the player may buy, shows that on the board, and
 * records purchases. DisplayPlatformsForBuying walks every connection node, asks
 * ConnectionBuyingAbilityCheck for its status, and then either shows the connection as buyable
 * with a price and a detail label or deselects it. Autoblocks that cannot be reached from a bought
 * active track or a bought autoblock are forced to the outside-neighbours status. BuyNode reruns
 * the check and passes the node to BuyStationTrack or BuyAutoBlock, which charge the wallet and
 * fill the two bought sets, then redraws the board when build mode is on. Those sets drive both
 * the neighbourhood rules and the station price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Score;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game
{
	public class Buying
	{
		/// <summary>
		/// Owner that supplies dependencies, localized strings and the build-mode flag.
		/// </summary>
		private readonly BuyController parent;
		/// <summary>
		/// Station signs switched on by DisplayPlatformsForBuying, kept so that the next redraw or
		/// DisableSigns can switch them off again.
		/// </summary>
		private readonly List<StationSign> possibleSigns = new List<StationSign>();
		/// <summary>
		/// Stations with at least one bought track. Its count sets the next station price and is
		/// compared with the researched station limit, and its members anchor the neighbourhood
		/// check.
		/// </summary>
		public HashSet<Station> boughtStations = new HashSet<Station>();
		/// <summary>
		/// Bought autoblocks; together with the active tracks of bought stations they are the
		/// starting points for autoblock reachability.
		/// </summary>
		public HashSet<AutoBlock> boughtAutoBlocks = new HashSet<AutoBlock>();

		public Buying(BuyController parent) { this.parent = parent; }

		public void DisplayPlatformsForBuying()
		{
			// Signs lit by the previous pass are switched off first, so only signs of stations
			// that are buyable now stay lit.
			possibleSigns.ForEach(sign => sign.SignEnabled = false);
			possibleSigns.Clear();

			// Only active tracks count, so a bought station contributes just the tracks actually
			// bought.
			var connectorsFromBoughtTracks = boughtStations
				.SelectMany(station => station.Tracks.Values)
				.Where(t => t.Active);

			var connectorsFromBoughtAutoblocks = boughtAutoBlocks;
			// Union of ReachableAutoBlocks over every bought starting point, built once here
			// rather than once per autoblock as the full check does it.
			var reachableAutoBlocks = new HashSet<AutoBlock>(
				connectorsFromBoughtTracks
					.Concat<Connection>(connectorsFromBoughtAutoblocks)
					.SelectMany(c => Context.Ctx.Deps.GameBoard.ReachableAutoBlocks[c])
			);
			
			Context.Ctx.Deps.NodeRepository.GetNodes()
				.OfType<Connection>()
				.ForEach(connection =>
			{
				// The neighbourhood check is skipped here because reachability is tested against
				// the precomputed set below.
				var buyingAbility = ConnectionBuyingAbilityCheck(connection, doNeighbourhoodCheck: false);
				
				if (connection is AutoBlock autoBlock)
				{
					if (!reachableAutoBlocks.Contains(autoBlock))
					{
						// Only statuses that would otherwise show as buyable are overridden, while
						// already bought autoblocks keep their status. Example: an unbought,
						// unreachable autoblock that the wallet could pay for becomes
						// NOK_OUTSIDE_NEIGHBOURS and is deselected.
						if (buyingAbility is ConnectionBuyingAbility.OK
						    or ConnectionBuyingAbility.NOK_INSUFFICIENT_FUNDS
						    or ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED)
						{
							buyingAbility = ConnectionBuyingAbility.NOK_OUTSIDE_NEIGHBOURS;
						}
					}
					
					// The tooltip gives the reason an autoblock is locked, and is set to null
					// otherwise so an earlier reason does not linger.
					switch (buyingAbility)
					{
						case ConnectionBuyingAbility.NOK_OUTSIDE_NEIGHBOURS:
							autoBlock.BoardAutoBlock.Tooltip.DynamicLocalizedText = parent.LsAutoblockLockedByStation;
							break;
						
						case ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED:
							autoBlock.BoardAutoBlock.Tooltip.DynamicLocalizedText = parent.LsAutoblockLockedByResearch;
							break;
						
						default:
							autoBlock.BoardAutoBlock.Tooltip.DynamicLocalizedText = null;
							break;
					}
				}

				switch (buyingAbility)
				{
					// These statuses still show the price and detail label, so the player sees
					// what is missing. The label comes from ConnectionBuyingDetailLabel, which
					// reruns the full check including the neighbourhood test.
					case ConnectionBuyingAbility.OK:
					case ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT:
					case ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED:
					case ConnectionBuyingAbility.NOK_INSUFFICIENT_FUNDS:
						// A literal dollar sign followed by the price; the ",0" is an alignment of
						// zero, so no padding is added.
						var priceString = $"${ConnectionBuyPrice(connection),0}";
						connection.BoardConnection.DisplayBuyingPossible(priceString, ConnectionBuyingDetailLabel(connection));

						PossibleToBuyEndpoints(connection);

						// The SignEnabled test lights each station's sign once and keeps it from
						// being added to possibleSigns twice when the station has several buyable
						// tracks.
						if (connection is Track track && track.Station != null && track.Station.StationSign != null && !track.Station.StationSign.SignEnabled)
						{
							track.Station.StationSign.SignEnabled = true;
							possibleSigns.Add(track.Station.StationSign);
						}

						break;

					case ConnectionBuyingAbility.NOK_NOT_FOR_SALE:
					case ConnectionBuyingAbility.NOK_ALREADY_BOUGHT:
					case ConnectionBuyingAbility.NOK_OUTSIDE_NEIGHBOURS:
						// Unbuyable connections are deselected so highlighting from an earlier
						// pass is cleared.
						connection.GetBoardNode().Deselect();
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			});
		}

		/// <summary>
		/// Highlights the board node at each non-null endpoint of a buyable connection that has
		/// one.
		/// </summary>
		private static void PossibleToBuyEndpoints(Connection connection)
		{
			connection
				.EndPoints
				.Where(point => point is not null && point.GetBoardNode() != null)
				.ForEach(point =>
				{
					point.GetBoardNode().PossibleToBuy();
				});
		}

		/// <summary>
		/// Result of ConnectionBuyingAbilityCheck: OK means buyable now, and each NOK value names
		/// the rule that failed first.
		/// </summary>
		public enum ConnectionBuyingAbility
		{
			OK,
			NOK_NOT_FOR_SALE,
			NOK_ALREADY_BOUGHT,
			NOK_OUTSIDE_NEIGHBOURS,
			NOK_EXCEEDS_RESEARCHED_STATION_COUNT,
			NOK_AUTOROUTING_NOT_RESEARCHED,
			NOK_INSUFFICIENT_FUNDS
		}

		/// <summary>
		/// Rules are tested in a fixed order and the first failure is returned: null or sink,
		/// already active, track station rules, autoblock rules, then funds. Example: with 3
		/// stations researched and 3 bought, a track of a fourth station returns the station-count
		/// status even if the wallet is also short.
		/// </summary>
		public ConnectionBuyingAbility ConnectionBuyingAbilityCheck(Connection connection, bool doNeighbourhoodCheck = true)
		{
			if (connection is null)
			{
				return ConnectionBuyingAbility.NOK_NOT_FOR_SALE;
			}

			if (connection is Sink)
			{
				return ConnectionBuyingAbility.NOK_NOT_FOR_SALE;
			}

			if (connection.Active)
			{
				return ConnectionBuyingAbility.NOK_ALREADY_BOUGHT;
			}

			if (connection is Track track)
			{
				if (track.Station == null)
				{
					return ConnectionBuyingAbility.NOK_NOT_FOR_SALE;
				}

				// With no bought stations any station may be the first; with an empty station
				// topology the neighbour rule is off.
				if (parent.Deps.GameBoard.StationsTopology.HasNodes() && boughtStations.Count > 0)
				{
					var neighbourStations = parent.Deps.GameBoard.StationsTopology.Neighbours(track.Station);
					// A track of an already bought station passes here; any other station must be
					// a topology neighbour of a bought one.
					if (!boughtStations.Contains(track.Station) && !neighbourStations.Intersect(boughtStations).Any())
					{
						return ConnectionBuyingAbility.NOK_OUTSIDE_NEIGHBOURS;
					}
				}

				var researchedStationCount = parent.Deps.ResearchController.ResearchedValue(ResearchController.Research.StationCount);
				// Stations are counted, not tracks. With 3 researched and 3 bought, further tracks
				// of those 3 stations pass while a new station fails.
				if (!boughtStations.Contains(track.Station) && researchedStationCount <= boughtStations.Count)
				{
					return ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT;
				}
			}

			if (connection is AutoBlock autoblock)
			{
				// Same reachability rule as in DisplayPlatformsForBuying, evaluated per call; it
				// is skipped when doNeighbourhoodCheck is false or the station topology is empty.
				if (doNeighbourhoodCheck && Context.Ctx.Deps.GameBoard.StationsTopology.HasNodes())
				{
					var connectorsFromBoughtTracks = boughtStations
												 .SelectMany(station => station.Tracks.Values)
												 .Where(t => t.Active);
					var connectorsFromBoughtAutoblocks = boughtAutoBlocks;

					bool autoblockIsReachableFromBoughtTracks = connectorsFromBoughtTracks
																.Concat<Connection>(connectorsFromBoughtAutoblocks)
																.Any(c => Context.Ctx.Deps.GameBoard.ReachableAutoBlocks[c].Contains(autoblock));
					if (!autoblockIsReachableFromBoughtTracks)
					{
						return ConnectionBuyingAbility.NOK_OUTSIDE_NEIGHBOURS;
					}
				}

				if (!parent.Deps.ResearchController.HasResearched(ResearchController.Research.Autoblock))
				{
					return ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED;
				}
			}

			// ConnectionBuyPrice throws ArgumentException for a connection that is neither a track
			// with a station nor an autoblock.
			var price = ConnectionBuyPrice(connection);
			if (parent.Deps.GameControllers.Wallet.MoneyAmount < price)
			{
				return ConnectionBuyingAbility.NOK_INSUFFICIENT_FUNDS;
			}

			return ConnectionBuyingAbility.OK;
		}

		private int ConnectionBuyPrice(Connection connection)
		{
			// The station price depends only on how many stations are bought, so every track of
			// every unbought station shows the same price.
			if (connection is Track { Station: { } })
			{
				return CryptoCurrencyWallet.NextStationCost(boughtStations.Count);
			}

			if (connection is AutoBlock)
			{
				return CryptoCurrencyWallet.ConnectionBuyPrice(connection);
			}

			throw new ArgumentException("neither station track nor autoblock: " + connection);
		}

		/// <summary>
		/// Text for the board label; null means no text. It runs the full check, so its status can
		/// differ from the one DisplayPlatformsForBuying used.
		/// </summary>
		private string ConnectionBuyingDetailLabel(Connection connection)
		{
			var abilityCheck = ConnectionBuyingAbilityCheck(connection);
			switch (abilityCheck)
			{
				case ConnectionBuyingAbility.OK:
					// Even when buying is allowed, an active building constraint replaces the
					// price with a disabled message, which has a story variant while a chapter is
					// active.
					return Context.Ctx.Deps.GameGrid.BuildingConstraint != null
						       ? Context.Ctx.Deps.StoryController?.ActiveChapter == null
							       ? parent.LsBuyDisabled.GetLocalizedString()
							       : parent.LsBuyDisabledByStory.GetLocalizedString()
						       : $"{parent.LsBuyFor.GetLocalizedString()} ${ConnectionBuyPrice(connection):0}";

				case ConnectionBuyingAbility.NOK_ALREADY_BOUGHT:
					return null;

				case ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT:
					return parent.LsStationCountResearchNotUnlocked.GetLocalizedString();

				case ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED:
					return parent.LsAutoRoutingResearchNotUnlocked.GetLocalizedString();

				case ConnectionBuyingAbility.NOK_INSUFFICIENT_FUNDS:
					return parent.LsInsufficientFunds.GetLocalizedString();

				case ConnectionBuyingAbility.NOK_NOT_FOR_SALE:
					return null;

				case ConnectionBuyingAbility.NOK_OUTSIDE_NEIGHBOURS:
					return null;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public void BuyNode(Node node, bool performCheck)
		{
			// For a node that is not a connection this is null, and the check then reports not for
			// sale and the method returns.
			var connection = node as Connection;

			if (performCheck)
			{
				var buyingAbilityCheck = ConnectionBuyingAbilityCheck(connection);
				// Failures caused by missing research open that research item; the other failures
				// only cancel.
				switch (buyingAbilityCheck)
				{
					case ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED:
						parent.Deps.GameButtons.ShowResearch(parent.Deps.ResearchController.GetResearchItem(ResearchController.Research.Autoblock));
						break;
					case ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT:
						Context.Ctx.Deps.EventManager.TriggerStationLimitReached();
						parent.Deps.GameButtons.ShowResearch(parent.Deps.ResearchController.GetResearchItem(ResearchController.Research.StationCount));
						break;
				}
			
				if (buyingAbilityCheck != ConnectionBuyingAbility.OK)
				{
					return;
				}

				// A building constraint blocks the purchase even after the check has passed.
				if (Context.Ctx.Deps.GameGrid?.BuildingConstraint != null)
				{
					return;
				}
			}

			// Without performCheck nothing is checked, and the helpers below also skip charging
			// the wallet.
			if (node is Track track)
			{
				if (!track.Active && track.Station != null)
				{
					BuyStationTrack(track, performCheck);
				}
			}

			if (node is AutoBlock autoblock)
			{
				if (!autoblock.Active)
				{
					BuyAutoBlock(autoblock, performCheck);
				}
			}

			// The redraw updates highlights, signs and the station price after the purchase.
			if (parent.InBuildMode)
			{
				DisplayPlatformsForBuying();
			}
		}

		private void BuyAutoBlock(AutoBlock autoBlock, bool performChecks = true)
		{
			// The wallet is charged first; if it refuses, nothing is activated or recorded.
			if (performChecks && !parent.Deps.GameControllers.Wallet.BuyAutoBlock(autoBlock))
			{
				return;
			}

			DeselectEndpoints(autoBlock);

			autoBlock.Active = true;
			boughtAutoBlocks.Add(autoBlock);
			Context.Ctx.Deps.EventManager.TriggerOnAutoblockBought(autoBlock);
		}

		public void BuyStationTrack(Track track, bool performChecks = true)
		{
			// The price is based on the station count before this station is added.
			if (performChecks && !parent.Deps.GameControllers.Wallet.BuyStation(boughtStations.Count))
			{
				return;
			}

			// The unlocking animation plays only while the station itself is not yet active.
			if (!track.Station.Active && track.Station.StationSign is not null)
			{
				track.Station.StationSign.PlayUnlockingAnimation();
			}

			DeselectEndpoints(track);

			track.Active = true;
			// Removing the sign stops the next redraw's reset from switching off the sign of a
			// bought station.
			possibleSigns.Remove(track.Station.StationSign);
			// The set ignores duplicates, so buying a second track of the same station raises
			// neither the count nor the next price.
			boughtStations.Add(track.Station);
			Context.Ctx.Deps.EventManager.TriggerOnPlatformBought(track);
		}

		private static void DeselectEndpoints(Connection connection)
		{
			connection.EndPoints
			          .Where(point => point is not null && point.GetBoardNode() != null)
			          .ForEach(point =>
			          {
				          point.GetBoardNode().Deselect();
			          });
		}

		/// <summary>
		/// Switches off every sign lit by DisplayPlatformsForBuying and forgets them.
		/// </summary>
		public void DisableSigns()
		{
			possibleSigns.ForEach(sign => sign.SignEnabled = false);
			possibleSigns.Clear();
		}
	}
}
