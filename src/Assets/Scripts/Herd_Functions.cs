/*
 * Manages the animal rigidbodies found under the herd object. It counts them, shows or hides them,
 * scatters or teleports them, averages their positions and tests whether the herd is gathered
 * inside a sphere. Hiding lifts an animal to y = 100, turns its gravity off and clears the active
 * flag on its TargetMovement_Controller. Showing restores the height from initPos. That active
 * flag is the shared state: the count, the centre of mass and both collection checks consider only
 * active animals. Awake must run first, because the other methods read the arrays it fills.
 */
using UnityEngine;
public class Herd_Functions : MonoBehaviour
{
    public GameObject herd;
    /// <summary>
    /// Filled in Awake from every Rigidbody under herd, including one on herd itself, and every
    /// animal index taken below refers to this order.
    /// </summary>
    [SerializeField] private Rigidbody[] animals;
    private static Vector3 herd_COM;
    private int num_animals;
    /// <summary>
    /// Bitmask selecting only physics layer 9, so OverlapSphere calls using it find only colliders
    /// on that layer.
    /// </summary>
    private int animal_layer = (1 << 9);
    /// <summary>
    /// Bitmask selecting only physics layer 11, used to detect colliders near the herd centre.
    /// </summary>
    private int fence_layer = (1 << 11);
    private void Awake()
    {
        animals = herd.GetComponentsInChildren<Rigidbody>();
        num_animals = herd.GetComponentsInChildren<Rigidbody>().Length;
        herd_COM = Vector3.zero;
    }

    public int NumberOfAnimals()
    {
        return num_animals;
    }

    /// <summary>
    /// Counts animals whose TargetMovement_Controller active flag is set; the same flag decides
    /// which animals GetHerdCOM averages and the collection checks expect.
    /// </summary>
    public int NumberOfActiveAnimals()
    {
        int num_animals_act = 0;
        foreach (Rigidbody animal in animals)
        {
            if (animal.GetComponent<TargetMovement_Controller>().active)
            {
                num_animals_act++;
            }
        }
        return (num_animals_act);
    }

    /// <summary>
    /// Hiding lifts each animal to y = 100, stops its motion, disables gravity and clears its
    /// active flag. Showing restores only the y of initPos, keeping current x and z, and re-enables
    /// gravity and the flag so the animal falls back under physics.
    /// </summary>
    public void DisplayAllAnimals(bool display)
    {
        if (display)
        {
            foreach (Rigidbody animal in animals)
            {
                Vector3 initAnimalPosition = animal.gameObject.GetComponent<TargetMovement_Controller>().initPos;
                animal.transform.position = new Vector3(animal.transform.position.x, initAnimalPosition.y, animal.transform.position.z);
                animal.GetComponent<Rigidbody>().useGravity = true;
                animal.GetComponent<TargetMovement_Controller>().active = true;

            }
        }
        else
        {
            foreach (Rigidbody animal in animals)
            {
                animal.transform.position = new Vector3(animal.transform.position.x, 100.0f, animal.transform.position.z);
                animal.velocity = Vector3.zero;
                animal.angularVelocity = Vector3.zero;
                animal.GetComponent<Rigidbody>().useGravity = false;
                animal.GetComponent<TargetMovement_Controller>().active = false;
            }
        }
    }

    public void DisplayAnimal(int animalNumber, bool display)
    {
        // Indices at or beyond the array length are ignored, and the branches repeat
        // DisplayAllAnimals for a single animal.
        if (animalNumber < animals.Length)
        {
            Rigidbody animal = animals[animalNumber];
            if (display)
            {

                Vector3 initAnimalPosition = animal.gameObject.GetComponent<TargetMovement_Controller>().initPos;
                animal.transform.position = new Vector3(animal.transform.position.x, initAnimalPosition.y, animal.transform.position.z);
                animal.GetComponent<Rigidbody>().useGravity = true;
                animal.GetComponent<TargetMovement_Controller>().active = true;
            }
            else
            {
                animal.transform.position = new Vector3(animal.transform.position.x, 100.0f, animal.transform.position.z);
                animal.velocity = Vector3.zero;
                animal.angularVelocity = Vector3.zero;
                animal.GetComponent<Rigidbody>().useGravity = false;
                animal.GetComponent<TargetMovement_Controller>().active = false;
            }
        }

    }
    /// <summary>
    /// Each animal keeps its y and gets a random x and z within the bounds, redrawn until no
    /// layer-9 collider lies within minInteranimalDistance of the candidate; the test can also hit
    /// animals not yet moved. Animals finish inactive with gravity off, so DisplayAllAnimals(true)
    /// is needed to release them.
    /// </summary>
    public void SetRandomAnimalPositions(Vector3 minPosition, Vector3 maxPosition, float minInteranimalDistance)
    {
        int signX = Random.Range(-1, 2);
        // Iterate through the animals and set random positions
        foreach (Rigidbody animal in animals)
        {
            bool posSet = true;
            while (posSet)
            {
                // Generate random x and z positions within the specified bounds
                float randomX = Random.Range(minPosition.x, maxPosition.x);
                float randomZ = Random.Range(minPosition.z, maxPosition.z);
                Vector3 randomPosition = new Vector3(randomX, animal.transform.position.y, randomZ);

                Collider[] collidingAgents = Physics.OverlapSphere(randomPosition, minInteranimalDistance, animal_layer);

                if (collidingAgents.Length == 0)
                {
                    animal.velocity = Vector3.zero;
                    animal.angularVelocity = Vector3.zero;
                    animal.transform.position = randomPosition;
                    animal.GetComponent<Rigidbody>().useGravity = false;
                    animal.GetComponent<TargetMovement_Controller>().active = false;
                    posSet = false;
                }
            }


        }
    }

    /// <summary>
    /// Mean position of active animals only; for example, active animals at (0,0,0) and (2,0,4)
    /// give (1,0,2). With none active the division is skipped and Vector3.zero is returned.
    /// </summary>
    public Vector3 GetHerdCOM()
    {
        Vector3 herdCOM = Vector3.zero;
        int num_animals_act = 0;
        foreach (Rigidbody animal in animals)
        {
            if (animal.GetComponent<TargetMovement_Controller>().active)
            {
                //Get the transform component of the rigidbody that makes up the sheep/header components
                Vector3 animal_pos = animal.GetComponent<Transform>().position;
                herdCOM = new Vector3(herdCOM.x + animal_pos.x, herdCOM.y + animal_pos.y, herdCOM.z + animal_pos.z);
                num_animals_act++;
            }
        }
        if (num_animals_act > 0)
        {
            herdCOM = herdCOM / num_animals_act;
        }
        return (herdCOM);
    }

    /// <summary>
    /// True only when at least one animal is active, the number of layer-9 colliders within
    /// com_radius of the herd centre equals the active count, and no layer-11 collider lies in that
    /// sphere. The local array shadows the animals field and counts colliders, not animals.
    /// </summary>
    public bool HerdCollected_InCom(float com_radius)
    {
        Vector3 herd_com_pos = GetHerdCOM();
        Collider[] animals = Physics.OverlapSphere(herd_com_pos, com_radius, animal_layer);
        Collider[] detectObsticals = Physics.OverlapSphere(herd_com_pos, com_radius, fence_layer);
        int num_animals_act = NumberOfActiveAnimals();
        bool all_collected = num_animals_act > 0 && num_animals_act == animals.Length;
        bool position_check = false;
        if (all_collected && detectObsticals.Length == 0)
        {
            position_check = true;
        }
        return position_check;
    }

    public bool HerdCollected_InTarget(GameObject target)
    {
        bool position_check = false;
        int num_animals_act = NumberOfActiveAnimals();
        if (num_animals_act > 0)
        {
            Vector3 targetPos = target.transform.position;
            // Radius is half the target's world x scale, so a scale of 6 gives 3; every active
            // animal must have its collider inside.
            Collider[] animals = Physics.OverlapSphere(targetPos, target.transform.lossyScale.x / 2, animal_layer);
            position_check = num_animals_act == animals.Length;
        }
        return position_check;
    }
    /// <summary>
    /// Picks any valid index, since the integer Random.Range excludes its upper bound. It then
    /// draws a distance in [min_seperation, max_seperation] and an angle in [-π, π] around the herd
    /// centre in the x-z plane, keeping the animal's y. It redraws until |x| &lt; 0.7 and |z| &lt;
    /// 0.35, and the centre includes the chosen animal if it is active.
    /// </summary>
    public void MoveRandomAnimal(float min_seperation, float max_seperation)
    {
        Vector3 herdCOM = GetHerdCOM();
        int random_animal_num = Random.Range(0, animals.Length);
        Rigidbody random_animal = animals[random_animal_num];
        Vector3 animal_new_pos = Vector3.zero;
        bool posSet = true;
        while (posSet)
        {
            float animal_distance = Random.Range(min_seperation, max_seperation);
            float animal_angle = Random.Range(-Mathf.PI, Mathf.PI);
            animal_new_pos = new Vector3(animal_distance * Mathf.Cos(animal_angle) + herdCOM.x, random_animal.transform.position.y, animal_distance * Mathf.Sin(animal_angle) + herdCOM.z);
            if (Mathf.Abs(animal_new_pos.x) < 0.7f && Mathf.Abs(animal_new_pos.z) < 0.35f)
            {
                posSet = false;
            }
        }
        // Motion is cleared so the teleported body does not keep its old velocity.
        random_animal.velocity = Vector3.zero;
        random_animal.angularVelocity = Vector3.zero;
        random_animal.transform.position = animal_new_pos;
    }

    /// <summary>
    /// Same polar draw around the herd centre, accepted only when |x| &lt; maxPosition.x and |z|
    /// &lt; maxPosition.z, a box symmetric about the origin; animalNumber is not range-checked.
    /// </summary>
    public void MoveAnimalToRandomLocation(int animalNumber, Vector3 maxPosition, float min_seperation, float max_seperation)
    {
        Vector3 herdCOM = GetHerdCOM();
        Rigidbody random_animal = animals[animalNumber];
        Vector3 animal_new_pos = Vector3.zero;
        bool posSet = true;
        while (posSet)
        {
            float animal_distance = Random.Range(min_seperation, max_seperation);
            float animal_angle = Random.Range(-Mathf.PI, Mathf.PI);
            animal_new_pos = new Vector3(animal_distance * Mathf.Cos(animal_angle) + herdCOM.x, random_animal.transform.position.y, animal_distance * Mathf.Sin(animal_angle) + herdCOM.z);
            if (Mathf.Abs(animal_new_pos.x) < maxPosition.x && Mathf.Abs(animal_new_pos.z) < maxPosition.z)
            {
                posSet = false;
            }
        }
        random_animal.velocity = Vector3.zero;
        random_animal.angularVelocity = Vector3.zero;
        random_animal.transform.position = animal_new_pos;

    }

    /// <summary>
    /// Teleports to the x and z of location, keeping the animal's current height, and clears its
    /// motion.
    /// </summary>
    public void MoveAnimalToLocation(int animalNumber, Vector3 location)
    {

        Rigidbody animal = animals[animalNumber];
        Vector3 animal_new_pos = location;
        animal_new_pos.y = animal.transform.position.y;
        animal.velocity = Vector3.zero;
        animal.angularVelocity = Vector3.zero;
        animal.transform.position = animal_new_pos;

    }

}
