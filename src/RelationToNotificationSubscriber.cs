/*
 * Relays RelationsManager updates to the UI: it subscribes in Awake and unsubscribes in OnDestroy.
 * For each update it either starts the meeting flow or pushes a notification with the character's
 * name.
 */
using Architecture;
using JetBrains.Annotations;
using Notifications;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
	public class RelationToNotificationSubscriber : MonoBehaviour
	{
		[Inject] RelationsManager _relationsManager;
		[Inject] INotificationSystem _notificationSystem;

		[SerializeField] private RelationCardsUI relationCardsUI;

		void Awake()
		{
			_relationsManager.RelationUpdated += RelationUpdated;
		}

		void OnDestroy()
		{
			_relationsManager.RelationUpdated -= RelationUpdated;
		}

		void RelationUpdated(RelationUpdate relation)
		{
			// A meeting starts the meeting flow; updates that came from a save load raise no
			// notification.
			if(relation.source.EqualsEx("Meet"))
			{
				relationCardsUI.StartMeet(relation.RuntimeRelationData.Character);
			}
			else if(!relation.source.EqualsEx("SAVE"))
			{
				// The description starts with a space. A positive LastTotalXpAdded, such as 15,
				// gives "Relation updated +15", and zero gives "Character discovered!".
				_notificationSystem.PushNotification(new Notification()
				                                     {
					                                     Title = relation.RuntimeRelationData.Character.GetName(),
					                                     Description =
						                                     " " + (relation.RuntimeRelationData.LastTotalXpAdded > 0 ? "Relation updated +" + relation.RuntimeRelationData.LastTotalXpAdded : "Character discovered!")
				                                     });
			}
		}
	}
}
