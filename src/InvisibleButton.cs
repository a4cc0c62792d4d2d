/*
 * Builds an invisible touch area. SetData sizes its box collider and can make it follow another
 * transform's x and y each frame while keeping its own z. A press on the tk2d button is raised
 * again as OnDown, which passes along this instance.
 */
using System;
using UnityEngine;

public class InvisibleButton : MonoBehaviour
{
   [SerializeField] private tk2dUIItem _button;
   [SerializeField] private BoxCollider _collider;

   /// <summary>
   /// The empty default delegate lets OnDown be invoked without a null check.
   /// </summary>
   public event Action<InvisibleButton> OnDown = delegate { };

   /// <summary>
   /// The null test is done once in SetData so that Update only checks a bool.
   /// </summary>
   private bool _targetTransformToFollowIsValid;
   private Transform _targetTransformToFollow;

   private void Start()
   {
      _button.OnDown += HandleButtonOnDown;
   }

   private void Update()
   {
      if(_targetTransformToFollowIsValid)
      {
         transform.position = new Vector3(_targetTransformToFollow.position.x, _targetTransformToFollow.position.y, transform.position.z);
      }
   }

   private void HandleButtonOnDown()
   {
      OnDown(this);
   }

   public void SetEnabled(bool isEnabled)
   {
      _button.enabled = isEnabled;
   }

   public void SetData(Vector2 dimensions, Transform targetTransformToFollow)
   {
      // Only the collider's width and height change; its depth is kept.
      _collider.size = new Vector3(dimensions.x, dimensions.y, _collider.size.z);

      _targetTransformToFollow = targetTransformToFollow;
      _targetTransformToFollowIsValid = _targetTransformToFollow != null;
   }
}
