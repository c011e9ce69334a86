/*
 * Drives the board camera: it focuses on nodes, trains, stations or plain bounds, can follow a
 * train every frame, and switches which layers the 2D physics raycaster reports. Awake finds the
 * BoardCamera and its child raycaster and virtual camera, and the other methods use BoardCamera
 * without a null test, while the raycaster methods return early when no raycaster exists.
 * Following ends when the camera is panned or moved. The raycast methods keep a permanent mask, so
 * a temporary mask can be undone with ResetTemporaryRaycast.
 */
using System.Collections.Generic;
using Cinemachine;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game
{
	public class CameraController : Controller.AbstractController, ICameraController
	{
		public Train.Train FollowedTrain { get; private set; }
		public BoardCamera BoardCamera { get; private set; }
		public CinemachineVirtualCamera GameCamera { get; private set; }
		/// <summary>
		/// False when no board camera was found.
		/// </summary>
		public bool CameraPannedThisFrame => BoardCamera != null && BoardCamera.PannedThisFrame;

		private Physics2DRaycaster physicsRaycaster;
		private int placeableLayer;
		/// <summary>
		/// Mask that ResetTemporaryRaycast restores.
		/// </summary>
		private LayerMask permanentLayerMask;

		protected override void Awake()
		{
			base.Awake();
			
			BoardCamera = FindObjectOfType<BoardCamera>();
			physicsRaycaster = BoardCamera?.GetComponentInChildren<Physics2DRaycaster>();
			GameCamera = BoardCamera?.GetComponentInChildren<CinemachineVirtualCamera>();
			placeableLayer = LayerMask.GetMask("Placeable");
		}


		private void OnEnable()
		{
			Deps.EventManager.CameraMovedAction += OnCameraMoved;
		}

		private void OnDisable()
		{
			Deps.EventManager.CameraMovedAction -= OnCameraMoved;
		}

		/// <summary>
		/// A positive move distance ends following, so a manual move wins over the followed train.
		/// </summary>
		private void OnCameraMoved(float distance)
		{
			if (distance > 0)
			{
				FollowedTrain = null;
			}
		}

		/// <summary>
		/// A pan in this frame clears the followed train before the follow step runs. Otherwise the
		/// camera moves to the train's bounds while the train is on the board and has a board
		/// train.
		/// </summary>
		private void Update()
		{
			if (CameraPannedThisFrame)
			{
				FollowedTrain = null;
			}

			if (FollowedTrain != null)
			{
				if (FollowedTrain.OnBoard)
				{
					if (FollowedTrain.BoardTrain != null)
					{
						BoardCamera.MoveToBound(FollowedTrain.BoardTrain.GetBounds());
					}
				}
			}
		}

		public void DisablePanning()
		{
			// The flag blocks new panning, and StopPanning ends a pan already in progress.
			BoardCamera.PannedDisabled = true;
			BoardCamera.StopPanning();
		}

		public void EnablePanning()
		{
			BoardCamera.PannedDisabled = false;
		}

		public void ResetCamera()
		{
			// Bounds are recomputed and applied to the view before the main camera test, so the
			// view limits update even when there is no main camera.
			Bounds cameraBounds = UpdateBounds();

			if (Deps.MainCamera == null)
			{
				return;
			}

			BoardCamera.MoveToBound(cameraBounds, instant: true, zoom: true);
		}

		/// <summary>
		/// Union of all board sprite bounds, left as default bounds when there are none. In the
		/// editor the view covers the whole grid instead: a 20 by 10 grid at the origin gives
		/// center (10, 5, 0) and size (20, 10, 0). The sprite union is returned in both cases.
		/// </summary>
		public Bounds UpdateBounds()
		{
			var isEditor = MainControllerHolder.Current is LevelEditor.EditorController;
			Bounds cameraBounds = default;
			var isInitialized = false;
			foreach (SpriteRenderer spriteRenderer in Deps.GameBoard.GetSpriteRenderers())
			{
				if (isInitialized)
				{
					cameraBounds.Encapsulate(spriteRenderer.bounds);
				}
				else
				{
					cameraBounds = spriteRenderer.bounds;
					isInitialized = true;
				}
			}

			if (isEditor)
			{
				var size = new Vector3(Deps.GameGrid.Size.x, Deps.GameGrid.Size.y, 0);
				BoardCamera.ViewBounds = new Bounds(Deps.GameGrid.transform.position + size / 2, size);
			}
			else
			{
				BoardCamera.ViewBounds = cameraBounds;
			}
			return cameraBounds;
		}

		/// <summary>
		///     Focus camera to single node
		/// </summary>
		public void FocusCameraToObject(Node obj, bool instant = false)
		{
			if (obj.GetBoardNode() == null)
			{
				return;
			}

			BoardCamera.MoveToBound(obj.GetBoardNode().GetBounds(), instant);
		}

		/// <summary>
		/// Nodes without a board node are skipped, and if none has one the camera stays where it
		/// is.
		/// </summary>
		public void FocusCameraToObjects(IEnumerable<Node> objs, bool instant = false, bool changeZoom = false, bool slowMove = false)
		{
			var bounds = default(Bounds);
			var set = false;

			foreach (Node node in objs)
			{
				if (node.GetBoardNode() == null)
				{
					continue;
				}

				if (!set)
				{
					bounds = node.GetBoardNode().GetBounds();
					set = true;
				}
				else
				{
					bounds.Encapsulate(node.GetBoardNode().GetBounds());
				}
			}

			if (set)
			{
				BoardCamera.MoveToBound(bounds, instant, changeZoom, slowMove);
			}
		}

		public void FocusCameraToTrain(Train.Train train, bool instant = false, bool changeZoom = false, bool slowMove = false)
		{
			if (train.BoardTrain == null)
			{
				return;
			}

			FocusToBounds(train.BoardTrain.GetBounds(), instant, changeZoom, slowMove);
		}

		public void FocusToBounds(Bounds bounds, bool instant = false, bool changeZoom = false, bool slowMove = false, float moveBackAfter = -1f)
		{
			BoardCamera.MoveToBound(bounds, instant, changeZoom, slowMove);
		}

		public void FocusToStation(Station station, bool changeZoom = false, bool slowMove = false, float moveBackAfter = -1f)
		{
			if (station?.StationSign is null)
			{
				return;
			}

			BoardCamera.MoveToBound(station.StationSign.GetBounds(), zoom: changeZoom, slowMove: slowMove, moveBackAfter: moveBackAfter);
		}

		public void SetRaycastForGrid()
		{
			// Mask 0 contains no layers, so the raycaster reports no 2D hits.
			SetRaycast(0);
		}

		public void SetRaycast(LayerMask layerMask)
		{
			if (physicsRaycaster == null)
			{
				return;
			}

			// Setting the current mask again does nothing, and the permanent mask is left
			// untouched as well.
			if (layerMask == physicsRaycaster.eventMask)
			{
				return;
			}

			// The new mask also becomes the permanent one, replacing any mask saved by
			// SetTemporaryRaycast.
			physicsRaycaster.eventMask = layerMask;
			permanentLayerMask = layerMask;
		}

		public void EnableRenderTextureCamera([NotNull] RenderTexture renderTexture)
		{
			BoardCamera.RenderTextureCamera.gameObject.SetActive(true);
			BoardCamera.RenderTextureCamera.targetTexture = renderTexture;
		}

		public void DisableRenderTextureCamera()
		{
			BoardCamera.RenderTextureCamera.gameObject.SetActive(false);
			BoardCamera.RenderTextureCamera.targetTexture = null;
		}

		public void SetRaycastForPlaceable()
		{
			SetRaycast(placeableLayer);
		}

		public void SetTemporaryRaycast(LayerMask layerMask)
		{
			if (physicsRaycaster == null)
			{
				return;
			}

			if (layerMask == physicsRaycaster.eventMask)
			{
				return;
			}

			// The current mask is saved before it is replaced. After two temporary calls in a row,
			// the saved mask is the first temporary one.
			permanentLayerMask = physicsRaycaster.eventMask;
			physicsRaycaster.eventMask = layerMask;
		}

		public void ResetTemporaryRaycast()
		{
			SetRaycast(permanentLayerMask);
		}

		public void ResetRaycast()
		{
			// ~0 sets every bit, so all layers are raycast.
			SetRaycast(~0);
		}

		public void FollowTrain(Train.Train train)
		{
			FollowedTrain = train;
		}

		public void StopFollowing()
		{
			FollowedTrain = null;
		}
	}
}
