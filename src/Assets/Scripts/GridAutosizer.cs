/*
 * Every frame, recomputes a GridLayoutGroup's padding, spacing and cell size so its fixed columns
 * or rows exactly fill the RectTransform.
 */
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
		GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
		Vector2 size = GetComponent<RectTransform>().rect.size;

		int columns = 1;
		int rows = 1;

		// The other axis comes from the child count, e.g. 7 children in 3 columns need 3 rows; a
		// flexible grid stays at 1 by 1.
		if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount) {
			columns = grid.constraintCount;
			rows = Mathf.Max(1, Mathf.CeilToInt(grid.transform.childCount / (float) columns));
		}
		if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount) {
			rows = grid.constraintCount;
			columns = Mathf.Max(1, Mathf.CeilToInt(grid.transform.childCount / (float) rows));
		}

		grid.padding = new RectOffset((int) PaddingAllSides, (int) PaddingAllSides, (int) PaddingAllSides, (int) PaddingAllSides);


		if (!TwoAxisSpacing) {
			grid.spacing = new Vector2(Spacing, Spacing);
			// Mirrors Spacing into both axes so the cell formula below reads a single pair.
			SpacingX = Spacing;
			SpacingY = Spacing;
		} else {
			grid.spacing = new Vector2(SpacingX, SpacingY);
		}

		if (!OnlyHorizontal) {
			// For example, width 300, padding 10, spacing 5 and 3 columns give (300 - 20 - 10) / 3
			// = 90.
			grid.cellSize = new Vector2(
				(size.x - PaddingAllSides * 2 - SpacingX * (columns-1)) / columns,
				(size.y - PaddingAllSides * 2 - SpacingY * (rows-1)) / rows);
		} else {
			// Keeps the current cell height and fits only the width.
			grid.cellSize = new Vector2(
				(size.x - PaddingAllSides * 2 - SpacingX * (columns-1)) / columns,
				grid.cellSize.y);
		}
	}
}
