using UnityEngine;
using UnityEngine.UI;

public class GridAutosizer : MonoBehaviour {
	public bool OnlyHorizontal;
	public bool TwoAxisSpacing;

	public float PaddingAllSides;
	public float Spacing;
	public float SpacingX;
	public float SpacingY;

	void Update() {
		GridLayoutGroup parent = GetComponent<GridLayoutGroup>();
		Vector2 s = GetComponent<RectTransform>().rect.size;

		int columns = 1;
		int rows = 1;

		if (parent.constraint == GridLayoutGroup.Constraint.FixedColumnCount) {
			columns = parent.constraintCount;
			rows = Mathf.Max(1, Mathf.CeilToInt(parent.transform.childCount / (float) columns));
		}
		if (parent.constraint == GridLayoutGroup.Constraint.FixedRowCount) {
			rows = parent.constraintCount;
			columns = Mathf.Max(1, Mathf.CeilToInt(parent.transform.childCount / (float) rows));
		}

		parent.padding = new RectOffset((int) PaddingAllSides, (int) PaddingAllSides, (int) PaddingAllSides, (int) PaddingAllSides);


		if (!TwoAxisSpacing) {
			parent.spacing = new Vector2(Spacing, Spacing);
			SpacingX = Spacing;
			SpacingY = Spacing;
		} else {
			parent.spacing = new Vector2(SpacingX, SpacingY);
		}

		if (!OnlyHorizontal) {
			parent.cellSize = new Vector2(
				(s.x - PaddingAllSides * 2 - SpacingX * (columns-1)) / columns,
				(s.y - PaddingAllSides * 2 - SpacingY * (rows-1)) / rows);
		} else {
			parent.cellSize = new Vector2(
				(s.x - PaddingAllSides * 2 - SpacingX * (columns-1)) / columns,
				parent.cellSize.y);
		}
	}
}
