=== Prologue ===
Mira: Good morning! You must be the new courier. I'm Mira. # Relation -i mira -m
Mira: Tom runs the forge across the street. You'll meet him soon.
Tom: So this is the courier everyone talks about. # Relation -i tom -m
~ Save()
Mira: Where will you go first?
* [Walk to the town square] -> Square
* [Help Mira at the bakery] -> Bakery
* {IsQuestTaskShown("first_delivery", "find_bakery")} [Hand Mira her parcel] -> Parcel

=== Square ===
A stranger in a grey coat watches you from the fountain.
Kellan: Hm. A new face.
Kellan: People here call me Old Kellan. # characterNameOverride -i kellan -n Old_Kellan -m ADD
Kellan: Remember that name. # Relation -i kellan -m
-> Evening

=== Bakery ===
Mira: Thank you! Nobody ever offers to help. # Relation -i mira -x 15
-> Evening

=== Parcel ===
Mira: My flour! I have waited all week for this. # Relation -i mira -x 25
-> Evening

=== Evening ===
The sun sets behind the bell tower.
Tom: Get some rest, courier. Tomorrow will be busy. # characterNameOverride -i kellan -m REMOVE
Mira: See you tomorrow, courier! # EndScreen
-> END

=== EveningRecap ===
Mira: Good to see you again, courier. Yesterday ended at sunset.
-> END

=== TestStart ===
Mira: This is the testing knot. # Relation -i mira -m
Mira: Some experience for Mira. # Relation -i mira -x 25
~ Save()
Mira: Pick one.
* [Plain choice] -> Evening
* {IsQuestTaskShown("first_delivery", "find_bakery")} [Quest choice] -> Parcel

=== QuestChecks ===
Mira: What about your tasks?
* {IsQuestTaskShown("first_delivery", "find_bakery")} [Bakery task shown] -> Evening
* {IsQuestTaskShown("first_delivery", "pay_courier")} [Payment task shown] -> Evening
* {IsTaskSecret("first_delivery", "pay_courier")} [Payment task secret] -> Evening
* {IsQuestTaskState("first_delivery", "find_bakery", "INCOMPLETE")} [Bakery task incomplete] -> Evening
* {IsQuestTaskState("first_delivery", "find_bakery", "COMPLETED")} [Bakery task completed] -> Evening
* {IsQuestTaskShown("lost_quest", "find_bakery")} [Unknown quest shown] -> Evening
* {IsTaskSecret("first_delivery", "lost_task")} [Unknown task secret] -> Evening
* {IsQuestTaskState("first_delivery", "find_bakery", "LOST")} [Unknown state] -> Evening
* [Leave] -> Evening
