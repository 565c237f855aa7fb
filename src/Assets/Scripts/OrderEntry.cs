/*
 * A row showing a strategic order: its name, which armies it uses, the target's flag (hidden when
 * there is no target), and an active toggle. SetOrder fills the row. TglActive_Change writes the
 * toggle back into the order and dims the row to 75% when the order is inactive.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class OrderEntry : MonoBehaviour
{

    public void SetOrder(StrategicOrder order)
    {
        LinkedOrder = order;
        Title.text = order.GetName();

        // The three flags are checked in turn, and later ones overwrite earlier text. NoGuards
        // wins over GuardsOnly, which wins over UseAll, and with none set the text is left
        // unchanged.
        if (order.Armytype_UseAll)
        {
            TxtArmy.text = "All";
        }
        if (order.Armytype_GuardsOnly)
        {
            TxtArmy.text = "Border Guards";
        }
        if(order.Armytype_NoGuards)
        {
            TxtArmy.text = "All except B. Guards";
        }

        if (order.Target != null)
        {
            Icon.sprite = order.Target.Flag;
            if (!order.Target.HasRealFlag)
            {
                Icon.color = order.Target.NationColor;
            }
            else
            {
                Icon.color = Color.white;
            }
        }
        else
        {
            Icon.gameObject.SetActive(false);
        }

        // Changing Toggle.isOn raises onValueChanged, which can run TglActive_Change. LinkedOrder
        // is assigned first so that handler has an order to write to.
        TglActive.isOn = order.Active;
    }
    
    public StrategicOrder GetLinkedOrder()
    {
        return LinkedOrder;
    }

    public void TglActive_Change() // Edited in inspector
    {
        LinkedOrder.Active = TglActive.isOn;
        if (TglActive.isOn)
        {
            Title.color = Color.white;
            TxtArmy.color = Color.white;
            if (LinkedOrder.Target != null)
            {
                if (!LinkedOrder.Target.HasRealFlag)
                {
                    Icon.color = LinkedOrder.Target.NationColor;
                }
                else
                {
                    Icon.color = Color.white;
                }
            }
        }
        else
        {
            // Multiplying by 0.75 also lowers alpha to 0.75, so inactive rows are greyer and
            // slightly see-through.
            Title.color = Color.white * 0.75f;
            TxtArmy.color = Color.white * 0.75f;
            if (LinkedOrder.Target != null)
            {
                if (!LinkedOrder.Target.HasRealFlag)
                {
                    Icon.color = LinkedOrder.Target.NationColor * 0.75f;
                }
                else
                {
                    Icon.color = Color.white * 0.75f;
                }
            }
        }
    }

    public bool Selected;
    public Text Title;
    public Text TxtArmy;
    public Toggle TglActive;
    public Image Icon;

    private StrategicOrder LinkedOrder;
}
