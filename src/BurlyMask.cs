using UnityEngine;

// Skeleton: to be written.
public class BurlyMask : Prop {
	public enum MaskType { None, Cave }
}
