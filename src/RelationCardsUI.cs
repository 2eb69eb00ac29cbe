/*
 * Shows character relation cards. The list is rebuilt from RelationsManager whenever its view
 * opens or a relation is updated: one card for each met relation, then optional locked placeholder
 * cards. Clicking a real card fills and opens the details panel, and clicking a placeholder pushes
 * a "locked" notification. StartMeet turns off the dialogue skip and auto passives and then starts
 * the meeting panel for a character. Initialize must run before Start, because Start clears the
 * list that Initialize creates.
 */
using System.Collections.Generic;
using Architecture;
using CharacterManagement;
using Notifications;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;

namespace PRIRETRO
{
	public class RelationCardsUI : MonoBehaviour, IInitializable
	{
		[SerializeField] private CardMeetingPanel _cardMeetingPanel;
		[SerializeField] private ViewMono        ViewMono;
		[SerializeField] private GameObject      ListContent;

		[SerializeField] private CharacterCardItemUI ItemPrefab;

		[SerializeField] private CharacterCardDetailsUI CharacterCardDetailsPanel;

		[SerializeField] private ViewMono characterCardDetailsPanelViewMono;

		[SerializeField] bool                                AddPlaceHolderLocked;
		[SerializeField] private List<Sprite>                PlaceHolderLockedSprites;
		[Inject]         private RelationsManager            _relationsManager;
		[Inject]         private INotificationSystem         _notificationSystem;
		[Inject]         private Dialogue.IDialogueManager _inkBasedDialogueManager;

		/// <summary>
		/// Created in Initialize. CleanList calls Clear on it, so it throws a
		/// NullReferenceException if called before Initialize has run.
		/// </summary>
		private List<CharacterCardItemUI> _allActiveList;


		public void Initialize()
		{
			_allActiveList = new List<CharacterCardItemUI>();
		}



		void Start()
		{
			// Both subscriptions are made in Start, so the injected manager and view must already
			// be set; both are removed in OnDestroy.
			_relationsManager.RelationUpdated += RelationUpdated;
			ViewMono.StateChanged             += ViewStateChanged;

			// Start only clears the list; cards are built the first time the view reports Opened or
			// a relation changes.
			CleanList();
		}

		private void OnDestroy()
		{
			_relationsManager.RelationUpdated -= RelationUpdated;
			ViewMono.StateChanged             -= ViewStateChanged;
		}

		void ViewStateChanged(ViewState? previousState, ViewState state)
		{
			// Only the transition into Opened triggers a rebuild; closing or other states leave the
			// cards as they are.
			if (state == ViewState.Opened) RefreshList();
		}

		void RelationUpdated(RelationUpdate relationUpdate)
		{
			RefreshList();
		}

		public void CleanList()
		{
			// Destroying the children also removes placeholder cards, which are never added to
			// _allActiveList.
			ListContent.transform.DestroyChildren(); //reset
			_allActiveList.Clear();
		}

		public void RefreshList()
		{
			// Clearing first keeps repeated refreshes from stacking duplicate cards.
			CleanList();

			var added = 0;
			_relationsManager.GetAllRelations().ForEach(relationData =>
			                                                   {
				                                                   // Unmet relations get no card and do not count
				                                                   // toward added.
				                                                   if (!relationData.Meet)
				                                                   {
					                                                   return;
				                                                   }

				                                                   var item = CreateListItem();
				                                                   _allActiveList.Add(item);
				                                                   item.Set(relationData);
				                                                   item.GetComponent<Button>()
				                                                      .onClick.AddListener(() => ListItemClicked(relationData));
				                                                   added++;
			                                                   });

			// The first `added` sprites are skipped and the rest become locked cards, which fill
			// the list up to the number of sprites. For example, with 2 met relations and 5
			// sprites, sprites 0 and 1 are skipped and 3 placeholders follow, for 5 cards in all.
			// If met relations reach or exceed the sprite count, no placeholders are added.
			if (AddPlaceHolderLocked)
			{
				if (PlaceHolderLockedSprites.Count == 0)
				{
					Debug.LogWarning("placeholdersprites enabled but no images assigned");
				}

				int skippedPlaceholders = 0;
				PlaceHolderLockedSprites.ForEach(placeholderSprite =>
				                                 {
					                                 if (skippedPlaceholders < added)
					                                 {
						                                 skippedPlaceholders++;
						                                 return;
					                                 }

					                                 var item = CreateListItem();
					                                 item.Set(null);
					                                 item.SetSprite(placeholderSprite);
					                                 item.GetComponent<Button>().onClick.AddListener(() => ListItemClicked(null));
				                                 });
			}
		}

		/// <summary>
		/// A null relation marks a placeholder click. Unity's integer Random.Range(0, 100) appends
		/// 0 to 99 to the title, and the notification uses a customTime of 1.
		/// </summary>
		private void ListItemClicked(RuntimeRelationData relationData)
		{
			if (relationData == null)
			{
				_notificationSystem.PushNotification(new Notification()
				                                     {
					                                     Title      = "Character locked " + Random.Range(0, 100),
					                                     customTime = 1,
				                                     });

				return;
			}

			CharacterCardDetailsPanel.Set(relationData);
			characterCardDetailsPanelViewMono.OpenWithAnimation();
		}

		CharacterCardItemUI CreateListItem()
		{
			return Instantiate(ItemPrefab, ListContent.transform).GetComponent<CharacterCardItemUI>();
		}

		/// <summary>
		/// Called by RelationToNotificationSubscriber for "Meet" updates. A passive that isn't
		/// present is skipped, and both passives are switched off before the panel is shown.
		/// </summary>
		public void StartMeet(ICharacter character)
		{
			var skipPassive = _inkBasedDialogueManager.DmPassives.GetOfType<Dialogue.SkipModeDmPassive>();
			if (skipPassive != null)
			{
				skipPassive.State.Value = false;
			}

			var autoPassive = _inkBasedDialogueManager.DmPassives.GetOfType<Dialogue.AutoModeDmPassive>();
			if (autoPassive != null)
			{
				autoPassive.State.Value = false;
			}

			_cardMeetingPanel.SetMeetData(character);
			_cardMeetingPanel.ShowAndStart();
		}
	}
}
