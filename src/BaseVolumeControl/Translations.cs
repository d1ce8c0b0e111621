/*
 * Holds the window's text for every language that has a column. Build returns a fresh table keyed
 * by the English phrase, and each value is an array with one translation per entry of Languages,
 * in the same order, so Russian is at index 0. The two members agree only by position, so every
 * row's array must match Languages in length and order. Rows come in blocks: the window's
 * controls, the messages, the groups, and the categories, where each name is followed directly by
 * its help text. Build makes a new dictionary on every call, so a caller that edits what it got
 * leaves later calls unchanged.
 */
using System.Collections.Generic;

namespace BaseVolumeControl
{
    /// <summary>
    /// The window's own words in the languages that have a column. English is the key of every
    /// row, so it needs no column of its own.
    /// </summary>
    internal static class Translations
    {
        /// <summary>
        /// The game's names of the languages, as Localization gives them. A language's position here
        /// is its column in every row.
        /// </summary>
        public static readonly string[] Languages = { "Russian" };

        /// <summary>
        /// One row for every phrase that reaches Tr.Translate.
        /// </summary>
        public static Dictionary<string, string[]> Build()
        {
            // The collection initializer calls Dictionary.Add for each row, so two rows with the
            // same English key throw an ArgumentException when Build runs, not at compile time.
            // Keys use the default string comparer, so a phrase finds its row only if case,
            // punctuation and spacing are identical. For example, "Press a key…" ends in the
            // single ellipsis character, and the same text typed with three dots would find
            // nothing. Adding a language to Languages means appending one string to the end of
            // every array here, because a row left shorter has no entry at the new index.
            return new Dictionary<string, string[]>
            {
                // The window, its buttons and its status.
                { "Building sounds", new[] { "Звуки построек" } },
                { "Turn off to play every building as in the normal game again.", new[] { "Выключите, чтобы все постройки снова звучали как в обычной игре." } },
                { "Enabled", new[] { "Включить" } },
                { "Volume of all buildings at once, together with each building's own slider below.", new[] { "Громкость всех построек сразу, вместе с отдельным ползунком каждой постройки ниже." } },
                { "All buildings volume", new[] { "Громкость всех построек" } },
                { "Press this key in game to silence every building at once, again to bring the sound back. Click the button to pick another key.", new[] { "Нажмите эту клавишу в игре, чтобы заглушить все постройки сразу, ещё раз — чтобы вернуть звук. Нажмите на кнопку, чтобы выбрать другую клавишу." } },
                { "Mute hotkey", new[] { "Клавиша тишины" } },
                { "Volume: how loud it is. 0% is silent, 100% is the normal game volume.", new[] { "Громкость: насколько громко. 0% — тишина, 100% — обычная громкость игры." } },
                { "Range: how far away it can be heard. 100% is the normal distance, less means you only hear it up close.", new[] { "Дальность: на каком расстоянии слышно. 100% — обычное расстояние, меньше — слышно только вблизи." } },
                { "Building", new[] { "Постройка" } },
                { "Volume", new[] { "Громкость" } },
                { "Range", new[] { "Дальность" } },
                { "Point at a row to see what it does.", new[] { "Наведите на строку, чтобы узнать, что она делает." } },
                { "Save keeps your changes and closes the window. Cancel (or Esc) puts everything back as it was when the window opened. Reset brings back the defaults.", new[] { "«Сохранить» сохраняет изменения и закрывает окно. «Отмена» (или Esc) возвращает всё как было при открытии окна. «Сброс» возвращает значения по умолчанию." } },
                { "Reset", new[] { "Сброс" } },
                { "Cancel", new[] { "Отмена" } },
                { "Save", new[] { "Сохранить" } },
                { "You have unsaved changes", new[] { "Есть несохранённые изменения" } },
                { "Press a key…", new[] { "Нажмите клавишу…" } },

                // The messages.
                { "Building sounds saved", new[] { "Звуки построек сохранены" } },
                { "Building sounds muted", new[] { "Звуки построек выключены" } },
                { "Building sounds back", new[] { "Звуки построек включены" } },

                // The groups.
                { "Protection", new[] { "Защита" } },
                { "Travel", new[] { "Путешествия" } },
                { "Production", new[] { "Производство" } },
                { "Farm and kitchen", new[] { "Ферма и кухня" } },
                { "Fire and light", new[] { "Огонь и свет" } },
                { "Everything else", new[] { "Всё остальное" } },

                // The categories, each name followed by its help.
                { "Shield generator hum", new[] { "Гул защитного купола" } },
                { "The constant hum of the shield generator and its dome, its start and stop, and the low fuel warning.", new[] { "Постоянный гул генератора щита и его купола, его включение и выключение и предупреждение о нехватке топлива." } },
                { "Shield generator hits", new[] { "Удары по куполу" } },
                { "The sound of enemies and projectiles hitting the dome.", new[] { "Звук ударов врагов и снарядов по куполу." } },
                { "Portals", new[] { "Порталы" } },
                { "The hum of portals.", new[] { "Гул порталов." } },
                { "Smelter", new[] { "Плавильня" } },
                { "The roar of the smelter and the sound of each finished bar.", new[] { "Гул плавильни и звук каждого готового слитка." } },
                { "Blast furnace", new[] { "Доменная печь" } },
                { "The roar of the blast furnace and the sound of each finished bar.", new[] { "Гул доменной печи и звук каждого готового слитка." } },
                { "Charcoal kiln", new[] { "Угольная печь" } },
                { "The fire of the charcoal kiln and the sound of each piece of coal.", new[] { "Огонь угольной печи и звук каждого куска угля." } },
                { "Eitr refinery", new[] { "Очиститель эйтира" } },
                { "The eitr refinery at work and the sound of each finished eitr.", new[] { "Работа очистителя эйтира и звук каждого готового эйтира." } },
                { "Spinning wheel", new[] { "Прялка" } },
                { "The spinning wheel turning and the sound of each finished thread.", new[] { "Вращение прялки и звук каждой готовой нити." } },
                { "Windmill", new[] { "Мельница" } },
                { "The creaking sails of the windmill and the sound of each finished flour.", new[] { "Скрип крыльев мельницы и звук каждой готовой муки." } },
                { "Beehives and nests", new[] { "Ульи и гнёзда" } },
                { "The buzzing of bees in beehives and the birds of bird nests.", new[] { "Жужжание пчёл в ульях и птицы в гнёздах." } },
                { "Fermenters", new[] { "Ферментёры" } },
                { "The bubbling of fermenters.", new[] { "Бульканье ферментёров." } },
                { "Sap extractors", new[] { "Сокосборники" } },
                { "Sap extractors on Yggdrasil roots.", new[] { "Сокосборники на корнях Иггдрасиля." } },
                { "Obliterators", new[] { "Утилизаторы" } },
                { "The obliterator and its lightning.", new[] { "Утилизатор и его молнии." } },
                { "Ships", new[] { "Корабли" } },
                { "Creaking hulls, sails and water around ships, also while sailing.", new[] { "Скрип корпусов, паруса и вода вокруг кораблей, в том числе на ходу." } },
                { "Fires and torches", new[] { "Костры и факелы" } },
                { "The crackle of campfires, hearths, braziers, torches and sconces.", new[] { "Треск костров, очагов, жаровен, факелов и настенных светильников." } },
                { "Cooking stations", new[] { "Готовка" } },
                { "Food sizzling on cooking stations and in the oven.", new[] { "Шипение еды на вертелах и в печи." } },
                { "Other buildings", new[] { "Остальные постройки" } },
                { "Constant sounds of any other building that is not in the list above.", new[] { "Постоянные звуки любых других построек, которых нет в списке выше." } },
                { "Forges and tables", new[] { "Кузницы и столы" } },
                { "The hum and fire of the forge, the black forge and the galdr table.", new[] { "Гул и огонь кузницы, чёрной кузницы и стола гальдра." } },
                { "Frost foundry and kiln", new[] { "Ледяная литейная и печь" } },
                { "The frost foundry and the frost kiln at work.", new[] { "Работа ледяной литейной и ледяной печи." } },
                { "Wards", new[] { "Обереги" } },
                { "The hum of an active ward.", new[] { "Гул активного оберега." } },
                { "Cauldrons", new[] { "Котлы" } },
                { "Bubbling cauldrons and mead cauldrons over the fire.", new[] { "Бульканье котлов и котлов для медовухи над огнём." } },
                { "Hot tub", new[] { "Горячая ванна" } },
                { "The water and the fire of the hot tub.", new[] { "Вода и огонь горячей ванны." } },
                { "Carts and sleds", new[] { "Телеги и сани" } },
                { "Wheels and runners of carts and sleds.", new[] { "Колёса телег и полозья саней." } },
                { "Siege engines", new[] { "Осадные машины" } },
                { "The battering ram and the catapult.", new[] { "Таран и катапульта." } }
            };
        }
    }
}
