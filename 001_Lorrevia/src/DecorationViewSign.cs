/*
 * Sets every sprite renderer in SignList to the sprite of the item a sign decoration shows. The
 * sprite is set once in Init, and the view subscribes to data changes only when the definition's
 * interaction is Sign.
 */
using System.Collections.Generic;
using UnityEngine;
using Logic.Farm.Buildings;
using Lorrevia.Utils;

internal class DecorationViewSign : DecorationView {
  [Header("Decoration Sign Properties")]
  public List<SpriteRenderer> SignList;

  public override void Init(FarmDataView farmDataView, BaseBuilding building)
  {
      base.Init(farmDataView, building);

      Decoration decoration = building as Decoration;
      if(decoration == null) return;

      DecorationDefinition.DecorationInteractionTypes type = decoration.Definition.Interaction;
      switch (type)
      {
          case DecorationDefinition.DecorationInteractionTypes.Sign:
              OnSignChange(decoration.SignContents);

              decoration.OnDataChange += OnDataChange;
              break;

          default:
              break;
      }
  }

  protected override void OnDestroy()
  {
      if (Decoration != null) Decoration.OnDataChange -= OnDataChange;
      base.OnDestroy();
  }

  private void OnDataChange(Decoration.DecorationData decorationData)
  {
      DecorationDefinition.DecorationInteractionTypes type = Decoration.Definition.Interaction;
      switch (type)
      {
          case DecorationDefinition.DecorationInteractionTypes.Sign:
              OnSignChange(decorationData as Decoration.SignData);

              break;

          default:
              break;
      }
  }

  private void OnSignChange(Decoration.SignData signData)
  {
      // Missing sign data or a missing item leaves the current sprites as they are.
      if (signData == null || signData.Item == null) return;

      foreach (SpriteRenderer signSprite in SignList)
      {
          if (signSprite == null)
              continue;

          // All renderers get the same sprite, looked up again for each one from the item's
          // SpriteId.
          signSprite.sprite = SpriteLibrary.GetSprite(signData.Item.SpriteId);
      }
  }
}
