-- A few rows to try SelvaLia on the Pohoda stand-in: one user, the settings of the farms FB and SL
-- and of the central unit CENT (every unit is the database xgate), products of both farms with
-- their batch codes, packagings with one marked default, and one batch in stock.
set search_path = dbo;

insert into XGUzivatel (CeleJmeno, PIN, NFC) values ('Jana Nováková', '1234', '04A1B2C3D4');

insert into VTbFBConf (VPrKey, VPrValue) values
  ('JednotkaFB', 'xgate'), ('JednotkaSL', 'xgate'), ('JednotkaCENT', 'xgate'),
  ('CRadaPriFB', 'PRyy'), ('CRadaPriSL', 'PSyy'),
  ('SestavaFB', '101'), ('TiskarnaFB', 'Zebra FB'), ('SestavaSL', '101'), ('TiskarnaSL', 'Zebra SL'),
  ('SqlProduktFB', 'SKz.VPrKodSarze in (''BC'', ''BK'')'), ('SqlProduktSL', 'SKz.VPrKodSarze = ''BS'''),
  ('SqlPrepravky', 'coalesce(SKz.VPrKodSarze, '''') = ''''');

insert into SKz (Nazev, MJ, Hmotnost, VPrObalVych, VPrObalPocet, VPrKodSarze) values
  ('Bez černý plody', 'kg', 0, false, 0, 'BC'),
  ('Bez černý květ', 'g', 0, false, 0, 'BK'),
  ('Bez SL plody', 'kg', 0, false, 0, 'BS'),
  ('Přepravka malá', 'ks', 0.5, true, 3, null),
  ('Přepravka velká', 'ks', 1.2, false, 1, null);

insert into SKzPoh (RefSKz, VCislo, PohPMJ) values (1, 'FB0112/BC01', 20.5);
