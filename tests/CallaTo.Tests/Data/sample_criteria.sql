-- The settings of the criteria-engine trees for the sample data: ASM01 manages the retail customers,
-- ASM02 the institutions (octroi zone OZ09), NIM1 is the NIM node, LT01 the off licence, CC09 the
-- temporary customer class. (CRITERIAENGINE stays False: set it to True for a run that writes the trees.)
set search_path = dbo, public;

update settings set name = 'ASM01' where id = 'ASMRETAIL';
update settings set name = 'ASM02' where id = 'ASMINSTITUTION';
update settings set name = 'NIM1' where id = 'NIM';
update settings set name = '''OZ09''' where id = 'INSTITUTIONID';
update settings set name = '''LT01''' where id = 'OFFLICENCE';
insert into settings (id, name) values ('OTHERCUSTCLASS', '''CC09''') on conflict (id) do update set name = excluded.name;

update itemmaster set displayorder = 1 where id = 'I003';
update itemmaster set displayorder = 2 where id = 'I001';
update itemmaster set displayorder = 3 where id = 'I002';
