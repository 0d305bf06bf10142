/*
 * Moves a leg's foot and bends its bone chain to reach it. LateUpdate decides where the foot
 * stands, and ResolveIK solves the chain with alternating backward and forward passes, then bends
 * joints toward a pole. The foot keeps its planted point until the chain is nearly stretched or
 * the goal has no ground under it; it then retargets the goal and eases toward it, rising
 * mid-step. Init caches the bones from this leaf up through chainLength ancestors, with their rest
 * directions, lengths and rotations in the frame of the transform above the chain.
 */
using UnityEngine;


public class BasicIKThing : MonoBehaviour
{
    public int chainLength = 2;

    protected Transform target;
    public Transform goal;
    public Transform pole;
    protected Vector3 targetPos;

    [Header("Solver Parameters")]
    public int iterations = 10;
    public float delta = 0.001f;
    [Range(0,1)]
    public float snapBackStrength = 1.0f;

    public Transform oppositeLeg;
    protected BasicIKThing other;

    public bool leftLeg;

    public float stepSpeed = 30;

    /// <summary>
    /// bonesLength[i] is the rest distance from bone i to bone i + 1, filled from the leaf back
    /// toward the top.
    /// </summary>
    protected float[] bonesLength; //Target to Origin
    protected float totalLength;
    protected Transform[] bones;
    protected Vector3[] positions;
    protected Vector3[] startDirSucc;
    protected Quaternion[] startRotBone;
    protected Quaternion startRotTarget;
    protected Transform root;

    public Rigidbody mainRb;

    public bool getGrounded() {
        return grounded;
    }
    protected bool grounded = false;
    bool lastGrounded = true;

    float lastSoundPlayed;

    protected Vector3 last;

    void Awake () {
		Init ();
	}


    void Init () {
        if (oppositeLeg != null) {
            other = oppositeLeg.GetComponent<BasicIKThing>();
        }

        
        // The bones are this transform plus chainLength ancestors, hence chainLength + 1 entries;
        // bonesLength has one fewer because it measures the gaps between them.
        bones = new Transform[chainLength + 1];
        positions = new Vector3[chainLength + 1];
        bonesLength = new float[chainLength];

        startDirSucc = new Vector3[chainLength + 1];
        startRotBone = new Quaternion[chainLength + 1];

        root = transform;
        // Walks chainLength + 1 parents up, so root ends one above the topmost bone. It throws
        // when the hierarchy runs out earlier; a null final root makes the space helpers use world
        // space.
        for (int i = 0; i <= chainLength; i++)
        {
            if(root == null)
                throw new UnityException("chain value too long");
		
            root = root.parent;
        }

        // The target is a new unparented object placed at the goal, so the foot can stay planted
        // while the goal moves.
        if (target == null) {
            target = new GameObject(gameObject.name + " Target").transform;
            target.position = goal.position;
            targetPos = goal.position;
        }
        startRotTarget = GetRotationRootSpace(target);

        var current = this.transform;
        totalLength = 0;
		for(int i=bones.Length-1; i >= 0; i--) {
            bones[i] = current;
            startRotBone[i] = GetRotationRootSpace(current);
			
			if(i == bones.Length - 1) {
				//leaf
				startDirSucc[i] = GetPositionRootSpace(target) - GetPositionRootSpace(current);
			} else {
				//mid bone
                startDirSucc[i] = GetPositionRootSpace(bones[i+1]) - GetPositionRootSpace(current);
                bonesLength[i] = startDirSucc[i].magnitude;

                totalLength += bonesLength[i];
            }
            current = current.parent;
        }
    }

    void LateUpdate () {
        bool onGround = GroundCheck(transform.position + Vector3.up * 0.1f, 0.15f);

        bool otherOnGround = true;
        if (other != null && other.isActiveAndEnabled) {
            otherOnGround = GroundCheck(other.transform.position + Vector3.up * 0.1f, 0.15f);
        }

        //Detects whether the foot can still reach its target position.
        //Also stops the foot from teleporting if the opposite foot can still reach its target position.
        if(Vector3.Distance(transform.parent.parent.position, transform.position) >= totalLength - 0.05f &&
            otherOnGround ||
            Vector3.Distance(transform.parent.parent.position, transform.position) >= totalLength) {
            // Reached when the grandparent-to-foot distance is within 0.05 of totalLength while
            // the other foot is down, or at full length otherwise. For example, with totalLength
            // 1.0 the step starts at 0.95 or at 1.0. last keeps the old plant point for the step
            // arc.
            last = targetPos;
            targetPos = goal.position;
            grounded = false;
        }
        

        //slightly above goal instead so you can't catch hold of the edge of the collider
        if (!GroundCheck(goal.position + Vector3.up * 0.1f, 0.15f)) {
            // With no ground just under the goal, the foot counts as airborne and follows the goal
            // at a fixed rate of 10 instead of stepSpeed.
            last = targetPos;
            targetPos = goal.position;
            grounded = false;
            target.position = Vector3.Lerp(target.position, targetPos, 10 * Time.deltaTime);
        }
        else {
            grounded = onGround;


            //Fake "weight" simulation
            target.position = Vector3.Lerp(target.position, targetPos, stepSpeed * Time.deltaTime * 0.65f);
            Vector3 currentTargetPos = target.position;
            // Lifts the target above the new plant point by half its distance to whichever of the
            // new or old plant point is nearer, capped at 0.5; midway on a 1.2 step that is 0.3.
            currentTargetPos.y = targetPos.y + Mathf.Min(0.5f, Mathf.Min(Vector3.Distance(targetPos, target.position) / 2, Vector3.Distance(last, target.position) / 2));
            target.position = currentTargetPos;
        }

        //leg is grounded now, play sound
        if(!lastGrounded && onGround && lastSoundPlayed <= 0) {
            // Plays the sound only on the frame the foot touches down and then starts a 0.1 s
            // cooldown, so touchdowns within that time stay silent.
            SoundManager.PlaySound(World.GetWorld().audioClips[4], 0.5f, transform.position);
            lastSoundPlayed = 0.1f;
        }
        //cooldown
        if (lastSoundPlayed > 0) {
            lastSoundPlayed -= Time.deltaTime;
        }
        lastGrounded = onGround;

        ResolveIK ();
	}

    bool GroundCheck(Vector3 pos, float dist) {
        RaycastHit hit = new RaycastHit();
        return Physics.Raycast(pos, Vector3.down, out hit, dist, LayerMask.GetMask("Ground"));
    }

    protected void ResolveIK () {
        if(target == null)
			return;
		
        // Re-caches the chain if chainLength has changed since Init, since every array size
        // depends on it.
        if(bonesLength.Length != chainLength)
            Init ();

		for (int i = 0; i < bones.Length; i++)
			positions [i] = GetPositionRootSpace (bones [i]);

		Vector3 targetPosition = GetPositionRootSpace(target);
		Quaternion targetRotation = GetRotationRootSpace (target);
		
		// If the target is at least the full chain length from the first bone, the bones are laid
		// in a straight line toward it; squared lengths are compared to avoid a square root.
		if((targetPosition-GetPositionRootSpace(bones[0])).sqrMagnitude >= totalLength*totalLength) {
            //just stretch it
            Vector3 direction = (targetPosition - positions[0]).normalized;
            for (int i = 1; i < positions.Length; i++)
                 positions [i] = positions [i - 1] + direction * bonesLength [i - 1];
        } else {
            //do backwards step
            for (int i = 0; i < positions.Length - 1; i++)
                positions[i + 1] = Vector3.Lerp(positions[i + 1], positions[i] + startDirSucc[i], snapBackStrength);
            
            // Each iteration pins the leaf to the target and walks back keeping bone lengths, then
            // walks forward from the unmoved first bone. It stops early once the leaf is within
            // delta of the target.
            for (int iteration = 0; iteration < iterations; iteration++) {
                  for (int i = positions.Length - 1; i > 0; i--) {
                      if (i == positions.Length - 1)
                          positions[i] = targetPosition; //Set it to target
                      else
                          positions[i] = positions[i + 1] + (positions[i] - positions[i + 1]).normalized * bonesLength[i]; //Set in line on distance
                  }

                  for (int i = 1; i < positions.Length; i++)
                      positions[i] = positions[i - 1] + (positions[i] - positions[i - 1]).normalized * bonesLength[i - 1];

                  //Close enough?
                  if ((positions[positions.Length - 1] - targetPosition).sqrMagnitude < delta * delta)
                      break;
              }
          }
          
          //move towards pole
          if (pole != null) {
              Vector3 polePosition = GetPositionRootSpace (pole);
              // Rotates each middle joint about the line through its neighbours toward the pole's
              // projection; both neighbours lie on that axis, so both adjacent bone lengths are
              // kept.
              for (int i = 1; i < positions.Length - 1; i++) {
                  Plane plane = new Plane (positions [i + 1] - positions [i - 1], positions [i - 1]);
                  Vector3 projectedPole = plane.ClosestPointOnPlane (polePosition);
                  Vector3 projectedBone = plane.ClosestPointOnPlane (positions [i]);
                  float angle = Vector3.SignedAngle (projectedBone - positions [i - 1], projectedPole - positions [i - 1], plane.normal);
                  positions [i] = Quaternion.AngleAxis (angle, plane.normal) * (positions [i] - positions [i - 1]) + positions [i - 1];
              }
          }

          //set position & rotation
          for (int i = 0; i < positions.Length; i++) {
              // The leaf takes the target's rotation change since Init, and every other bone turns
              // its rest direction onto its new direction to its child.
              if (i == positions.Length - 1)
                  SetRotationRootSpace(bones[i], Quaternion.Inverse(targetRotation) * startRotTarget * Quaternion.Inverse(startRotBone[i]));
              else
                  SetRotationRootSpace(bones[i], Quaternion.FromToRotation(startDirSucc[i], positions[i + 1] - positions[i]) * Quaternion.Inverse(startRotBone[i]));

              SetPositionRootSpace(bones[i], positions[i]);
          }
    }
	
	/// <summary>
	/// Position relative to root's position and rotation, ignoring scale; with no root, world space
	/// is used.
	/// </summary>
	Vector3 GetPositionRootSpace (Transform current) {
		if(root == null)
			return current.position;
		else
			return Quaternion.Inverse (root.rotation) * (current.position - root.position);
	}

	void SetPositionRootSpace (Transform current, Vector3 position) {
		if(root == null)
			current.position = position;
		else
			current.position = root.rotation * position + root.position;
	}

	Quaternion GetRotationRootSpace (Transform current) {
		//inverse(after) * before => rot: before -> after
		if(root == null)
			return current.rotation;
		else
			return Quaternion.Inverse (current.rotation) * root.rotation;
    }

	void SetRotationRootSpace (Transform current, Quaternion rotation) {
		if(root == null)
			current.rotation = rotation;
		else
			current.rotation = root.rotation * rotation;
    }
}
