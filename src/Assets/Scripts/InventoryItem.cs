using UnityEngine;

public class InventoryItem : MonoBehaviour
{

	public string Key;
	public bool FollowsPlayer;
	private float speed = 4.8f;
	private float minDistance = 1.0f;

	// Current float offset applied on top of the follow position
	float xOffset;
	float yOffset;

	// Noise is just a sine wave
	// Each note gets a random phase so they don't float in sync
	float piXOffset;
	float piYOffset;

	// Sine frequency and amplitude for when item following player and note is held
	float floatXFrequency = 0.5f;
	float floatXAmplitude = 0.1f;

	float floatYFrequency = 1f;
	float floatYAmplitude = 0.25f;

	private void Reset()
	{
		// Runs when the component is added in the editor, so Key defaults to the object name.
		Key = gameObject.name;
	}

	private void Awake()
	{
		piXOffset = Random.Range(0f, Mathf.PI * 2);
		piYOffset = Random.Range(0f, Mathf.PI * 2);
	}

	// Return distance between leader and item
	public float UpdateFollow(GameObject leader, bool useDistance = true)
	{

		// Removes last frame's float offset first, so following uses the base position and the
		// sine doesn't pile up.
		transform.position = new Vector2(transform.position.x - xOffset, transform.position.y - yOffset);

		float distance = Vector2.Distance(transform.position, leader.transform.position);

		var _minDistance = useDistance ? minDistance : 0f;

		// With useDistance off, the item always moves toward the leader itself.
		if (!useDistance || distance > _minDistance)
		{
			// Speed grows with the excess distance and caps at 4.8. Being 0.3 units past
			// minDistance gives 2.88 units/s.
			float step = Mathf.Min(speed, (distance - _minDistance) * speed * 2);
			transform.position = Vector2.MoveTowards(transform.position, leader.transform.position, step * Time.deltaTime);

		}

		xOffset = Mathf.Sin(Time.fixedTime * (Mathf.PI - piXOffset) * floatXFrequency) * floatXAmplitude;
		yOffset = Mathf.Sin(Time.fixedTime * (Mathf.PI - piYOffset) * floatYFrequency) * floatYAmplitude;
		transform.position = new Vector2(transform.position.x + xOffset, transform.position.y + yOffset);

		return distance;
	}

	public override bool Equals(object obj)
	{
		if (obj == null || !GetType().Equals(obj.GetType()))
		{
			return false;
		}
		else
		{
			InventoryItem item = (InventoryItem)obj;
			// Items are equal when their Keys match, even if they are different instances.
			return Key.Equals(item.Key);
		}
	}

	/// <summary>
	/// This replaces UnityEngine.Object's ==, so a destroyed item no longer compares equal to null.
	/// </summary>
	public static bool operator ==(InventoryItem a, InventoryItem b)
	{
		if (a is null && b is null)
		{
			return true;
		}
		// Swaps the operands so the non-null side's Equals(null) returns false.
		if (a is null && b is not null)
		{
			return b == a;
		}
		return a.Equals(b);
	}

	public static bool operator !=(InventoryItem a, InventoryItem b)
	{
		if (a is null && b is null)
		{
			return false;
		}
		if (a is null && b is not null)
		{
			return b != a;
		}
		return !a.Equals(b);
	}

	public override int GetHashCode()
	{

		return Key.GetHashCode();
	}
}
